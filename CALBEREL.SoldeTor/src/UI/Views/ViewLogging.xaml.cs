/*
 * Lists log entries, newest first, and shows the connection state in a BoxView indicator. The
 * collection is filled from the log's current items at construction. While the view is shown, each
 * inserted log item is added at the top through the InsertedLogItem event, and OnUnload removes
 * that handler.
 */
using System.Collections.ObjectModel;
using CALBEREL.SoldeTor.DataBase.Logging;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewLogging : IViewConnectionState, IViewShown, IViewUnload
    {
        #region Public members

		public ViewLogging()
		{
			InitializeComponent();

		    // The ObservableCollection constructor copies the items, so later log entries reach
		    // the list only through the event handler.
		    this.observableCollection = new ObservableCollection<Log>(DataBase.Logging.Logging.Instance.LogItems);

		    this.ListView.ItemsSource = this.observableCollection;
		}

	    #endregion

        #region IViewShown

        public void OnShown()
        {
            // New entries appear only from this point until OnUnload removes the handler.
            DataBase.Logging.Logging.Instance.InsertedLogItem += Instance_InsertedLogItem;

            SetConnectionState(NavigationManager.Instance.ConnectionState);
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

        #region IViewConnectionState

        public void SetConnectionState(ConnectionStates connectionState)
        {
            ViewBase.SetConnectionState(connectionState, this.BoxView);
        }

        #endregion

        #region Private members

        private ObservableCollection<Log> observableCollection;

        #endregion

        #region Event handler

        private void Instance_InsertedLogItem(object sender, EventArgsLogItem e)
        {
            // Index 0 keeps the newest entry at the top of the list.
            this.observableCollection.Insert(0, e.LogItem);
        }

        #endregion
    }
}
