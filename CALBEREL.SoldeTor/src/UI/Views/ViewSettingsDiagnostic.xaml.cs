using System;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.DataBase.Logging;
using CALBEREL.SoldeTor.Journal;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{

    /// <summary>
    /// View for connection diagnostic info
    /// </summary>
    public partial class ViewSettingsDiagnostic : ContentPage, IViewConnectionState, IViewShown, IViewUnload
    {
        /// <summary>
        /// Written by the log insert event, which may fire off the UI thread, and read on the UI
        /// thread after the delete, so it is volatile.
        /// </summary>
        private volatile bool logItemsExist;


        /// <summary>
        /// Constructor
        /// </summary>
        public ViewSettingsDiagnostic()
        {
            this.InitializeComponent();

            // The binding context is assumed to be set by the XAML during InitializeComponent; if
            // it is null, the connection test section stays visible.
            var settings = (ViewModelSettings)BindingContext;

            // The connection test section is only kept when connected to V9.
            if (settings != null && !settings.IsConnectedToV9)
                TableViewSettings.Root.Remove(ConnectionTestSection);
        }

        #region Viewhandling

        /// <summary>
        /// Called when the view is about to be displayed
        /// </summary>
        public void OnShown()
        {
            // Any earlier attachment is removed first, so the handler is attached only once however often the page is shown.
            DataBase.Logging.Logging.Instance.InsertedLogItem -= Instance_InsertedLogItem;
            DataBase.Logging.Logging.Instance.InsertedLogItem += Instance_InsertedLogItem;
            // The flag is read after subscribing, so an item inserted between the two steps still
            // leaves the buttons enabled.
            logItemsExist = DataBase.Logging.Logging.Instance.LogItemsExist;
            ButtonLoggingSend.IsEnabled = ButtonLoggingShow.IsEnabled = ButtonLoggingDeleteAll.IsEnabled = logItemsExist;

            // The indicator is refreshed on every show, because state changes made while the page
            // was hidden are not pushed to it.
            this.SetConnectionState(NavigationManager.Instance.ConnectionState);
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

        /// <summary>
        /// Sets the connection state
        /// </summary>
        /// <param name="connectionState">Connectionstate</param>
        public void SetConnectionState(ConnectionStates connectionState)
        {
            ViewBase.SetConnectionState(connectionState, this.BoxView);
        }

        #region Eventhandling

        /// <summary>
        /// Handler for testing the connection to the server
        /// </summary>
        protected async void ButtonConnectionTest_Clicked(object sender, EventArgs args)
        {
            // Prüfen der Verbindung
            await NavigationManager.Instance.DisplayViewConnectionTest();
        }

        /// <summary>
        /// Handler for clearing the cache
        /// </summary>
        protected async void ButtonCacheClear_Clicked(object sender, EventArgs args)
        {
            ButtonCacheClear.IsEnabled = false;
            ButtonCacheClear.Text = Texts.ViewSettingsDiagnostic_CacheClear_Running;

            // The cache work runs off the UI thread, so the button can show its running text in
            // the meantime.
            await Task.Run(async () =>
            {
                // Clear caches
                AttachmentCache.Instance.Invalidate();
                await PictureCache.Instance.InvalidateAsync();
                JournalCache.Instance.Invalidate();

                // Reload the favourites
                MessagingCenter.Send<Page>(this, "CacheClear");

                // Reload the webviews
                NavigationManager.Instance.ReloadWebViews(false);

                // The one-second delay keeps the running text visible even when clearing finishes
                // at once.
                await Task.Delay(1000);
            });

            // The UI is updated again after the await, which resumes on the UI thread's context.
            ButtonCacheClear.IsEnabled = true;
            ButtonCacheClear.Text = Texts.ViewSettingsDiagnostic_CacheClear;
        }

        /// <summary>
        /// Handler for deleting all logitems from database
        /// </summary>
        protected async void ButtonLoggingDeleteAll_Clicked(object sender, EventArgs args)
        {
            // The flag is cleared before deleting. If an item is inserted during the delete, the
            // event sets it true again, and the buttons are re-enabled below.
            ButtonLoggingSend.IsEnabled = ButtonLoggingShow.IsEnabled = ButtonLoggingDeleteAll.IsEnabled = logItemsExist = false;
            ButtonLoggingDeleteAll.Text = Texts.ViewSettingsDiagnostic_LoggingDeleteAll_Running;

            await Task.Run(async () =>
            {
                DataBase.Logging.Logging.Instance.DeleteAllLogItems();
                await Task.Delay(1000);
            });

            // The buttons are restored from the flag, not forced on, so they stay disabled after
            // an empty delete.
            ButtonLoggingDeleteAll.IsEnabled = ButtonLoggingSend.IsEnabled = ButtonLoggingShow.IsEnabled = logItemsExist;
            ButtonLoggingDeleteAll.Text = Texts.ViewSettingsDiagnostic_LoggingDeleteAll;
        }

        /// <summary>
        /// Handler for sending the logitems
        /// </summary>
        protected async void ButtonLoggingSend_Clicked(object sender, EventArgs args)
        {
            // Disabling the button blocks a second send while one is running.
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

        #endregion

        /// <summary>
        /// Logitem has been inserted
        /// </summary>
        private void Instance_InsertedLogItem(object sender, EventArgsLogItem e)
        {
            this.logItemsExist = true;
            // The event can be raised from any thread, so control updates are marshalled to the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ButtonLoggingDeleteAll.IsEnabled = ButtonLoggingSend.IsEnabled = ButtonLoggingShow.IsEnabled = true;
            });
        }
    }
}
