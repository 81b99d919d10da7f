/*
 * Modal form of the log list, with no connection indicator and with a back button that closes the
 * modal. It takes a copy of the current log items when built. It adds each newly inserted entry at
 * the top only between OnShown and OnUnload.
 */
using System.Collections.ObjectModel;
using CALBEREL.SoldeTor.DataBase.Logging;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewLoggingModal : IViewShown, IViewUnload
    {
        #region Public members

		public ViewLoggingModal()
		{
			InitializeComponent();

		    // The constructor copies the existing items, and later inserts arrive only through
		    // InsertedLogItem.
		    this.observableCollection = new ObservableCollection<Log>(DataBase.Logging.Logging.Instance.LogItems);

		    this.ListView.ItemsSource = this.observableCollection;
		}

	    #endregion

        #region IViewShown

        public void OnShown()
        {
            DataBase.Logging.Logging.Instance.InsertedLogItem += Instance_InsertedLogItem;
        }

        #endregion

        #region IViewUnload

        public void OnUnload()
        {
            // Any failure while removing the handler is ignored, so unloading always finishes.
            try { DataBase.Logging.Logging.Instance.InsertedLogItem -= Instance_InsertedLogItem;  }
            catch { }
        }

        #endregion

        #region Event handler

        protected async void ButtonBack_Clicked(object sender, System.EventArgs args)
        {
            // Removes this modal from the navigation stack with an animation, which then leads to
            // its unload.
            await NavigationManager.Instance.PopModalAsync(animate: true);
        }

        #endregion

        #region Private members

        private ObservableCollection<Log> observableCollection;

        #endregion

        #region Event handler

        private void Instance_InsertedLogItem(object sender, EventArgsLogItem e)
        {
            // Inserting at index 0 puts the latest log entry first.
            this.observableCollection.Insert(0, e.LogItem);
        }

        #endregion
    }
}
