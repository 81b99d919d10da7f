using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.DataBase.Logging;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{

    /// <summary>
    /// Modal view for diagnostic info
    /// </summary>
    public partial class ViewSettingsDiagnosticModal : ContentPage, IViewShown, IViewUnload
    {
        /// <summary>
        /// Shared between the insert event, which may run on another thread, and the UI thread.
        /// </summary>
        private volatile bool logItemsExist;
        /// <summary>
        /// Tick timestamps of the most recent taps on the version entry, at most seven, oldest
        /// first; created on the first tap.
        /// </summary>
        private List<long> taps;


        /// <summary>
        /// Constructor
        /// </summary>
        public ViewSettingsDiagnosticModal()
        {
            this.InitializeComponent();
            this.logItemsExist = false;
            this.taps = null;
        }

        #region Viewhandling

        /// <summary>
        /// Called when the view is about to be displayed
        /// </summary>
        public void OnShown()
        {
            logItemsExist = DataBase.Logging.Logging.Instance.LogItemsExist;
            // Unlike the non-modal page, the flag is read before subscribing, so an insert in
            // between leaves the buttons disabled until the next log item.
            DataBase.Logging.Logging.Instance.InsertedLogItem -= Instance_InsertedLogItem;
            DataBase.Logging.Logging.Instance.InsertedLogItem += Instance_InsertedLogItem;
            ButtonLoggingShow.IsEnabled = ButtonLoggingSend.IsEnabled = ButtonLoggingDeleteAll.IsEnabled = logItemsExist;
        }

        /// <summary>
        /// Called when the view has been unloaded from memory
        /// </summary>
        public void OnUnload()
        {
            try
            {
                DataBase.Logging.Logging.Instance.InsertedLogItem -= Instance_InsertedLogItem;
            }
            catch
            { }
        }

        #endregion


        #region Eventhandling

        /// <summary>
        /// Handler to close the modal
        /// </summary>
        protected async void ButtonBack_Clicked(object sender, EventArgs args)
        {
            await NavigationManager.Instance.PopModalAsync(true);
        }

        /// <summary>
        /// Handler for deleting all logitems from database
        /// </summary>
        protected async void ButtonLoggingDeleteAll_Clicked(object sender, EventArgs args)
        {
            // An insert during the delete sets the flag true again, and the buttons come back
            // enabled below.
            ButtonLoggingSend.IsEnabled = ButtonLoggingShow.IsEnabled = ButtonLoggingDeleteAll.IsEnabled = logItemsExist = false;
            ButtonLoggingDeleteAll.Text = Texts.ViewSettingsDiagnostic_LoggingDeleteAll_Running;

            await Task.Run(async () =>
            {
                DataBase.Logging.Logging.Instance.DeleteAllLogItems();
                await Task.Delay(1000);
            });

            // The buttons follow the flag, so they stay disabled unless an item arrived during the
            // delete.
            ButtonLoggingDeleteAll.IsEnabled = ButtonLoggingSend.IsEnabled = ButtonLoggingShow.IsEnabled = logItemsExist;
            ButtonLoggingDeleteAll.Text = Texts.ViewSettingsDiagnostic_LoggingDeleteAll;
        }

        /// <summary>
        /// Handler for sending the logitems
        /// </summary>
        protected async void ButtonLoggingSend_Clicked(object sender, EventArgs args)
        {
            ButtonLoggingSend.IsEnabled = false;
            await LogSender.Send(this);
            ButtonLoggingSend.IsEnabled = true;
        }

        /// <summary>
        /// Handler for showing loggingview
        /// </summary>
        protected async void ButtonLoggingShow_Clicked(object sender, EventArgs args)
        {
            await NavigationManager.Instance.DisplayViewLogging();
        }

        /// <summary>
        /// Handler for tapping onto the version number
        /// </summary>
        protected async void ImageCell_Version_Tapped(object sender, EventArgs e)
        {
            // Created lazily, so a page that is never tapped allocates nothing.
            if(taps == null)
            {
                taps = new List<long>();
            }

            // Add timestamp in ticks
            taps.Add(DateTime.Now.Ticks);

            // Remove element 0
            if (taps.Count > 7)
            {
                // Only the last seven taps are kept.
                taps.RemoveAt(0);
            }

            // Check if last 7 taps are in a 2 seconds window
            if (taps.Count > 6)
            {
                // Elapsed time from the oldest to the newest of the seven kept taps. For example,
                // taps 0.25 s apart span 1.5 s and trigger the page.
                TimeSpan timeSpan = TimeSpan.FromTicks(taps[6] - taps[0]);

                // The list is not cleared, so every further quick tap keeps the window under 2 s
                // and opens the page again.
                if (timeSpan.TotalSeconds < 2)
                {
                    await NavigationManager.Instance.DisplayViewEasterEgg();
                }
            }
        }
        #endregion

        /// <summary>
        /// Logitem has been inserted
        /// </summary>
        private void Instance_InsertedLogItem(object sender, EventArgsLogItem e)
        {
            this.logItemsExist = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                ButtonLoggingDeleteAll.IsEnabled = ButtonLoggingSend.IsEnabled = ButtonLoggingShow.IsEnabled = true;
            });
        }
    }
}
