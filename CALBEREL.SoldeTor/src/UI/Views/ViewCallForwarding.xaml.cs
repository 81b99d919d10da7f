/*
 * Code-behind for a page that lists call-forwarding items. Taps and text edits on an item run that
 * item's commands. While the page is visible, it listens to its view model. It remembers the last
 * edited Entry and briefly disables and re-enables that entry when the view model reports
 * ShouldHideKeyboard as true.
 */
#region Using Directives

using System;
using System.ComponentModel;
using CALBEREL.SoldeTor.UI.ViewItems;
using CALBEREL.SoldeTor.UI.ViewModels;
using Xamarin.Forms;

#endregion

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewCallForwarding : ContentPage
    {
        #region Private Fields

        /// <summary>
        /// Last Entry whose text change reached an item; null until the first edit.
        /// </summary>
        private Entry _lastChangedEntry;

        #endregion


        #region Constructors

        public ViewCallForwarding()
        {
            InitializeComponent();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// BindingContext must be a ViewModelCallForwarding by the time the page appears, or this
        /// cast fails. The handler is removed in OnDisappearing, so it only runs while the page is
        /// visible.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((ViewModelCallForwarding)BindingContext).PropertyChanged += ViewCallForwarding_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ((ViewModelCallForwarding)BindingContext).PropertyChanged -= ViewCallForwarding_PropertyChanged;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// The page itself is passed as the command parameter; cells bound to other types are
        /// ignored.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell is not null
                && viewCell.BindingContext is not null
                && viewCell.BindingContext is ViewItemCallForwarding)
            {
                ((ViewItemCallForwarding)viewCell.BindingContext).PrimaryCommand?.Execute(this);
            }
        }

        private void Entry_TextChanged(object sender, EventArgs e)
        {
            var entry = (Entry)sender;
            if (entry is not null
                && entry.BindingContext is not null
                && entry.BindingContext is ViewItemCallForwarding)
            {
                ((ViewItemCallForwarding)entry.BindingContext).EntryChangedCommand?.Execute(this);
                // Recorded only after the item's command has run, and only for entries bound to an
                // item.
                _lastChangedEntry = entry;
            }
        }

        private void ViewCallForwarding_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModelCallForwarding = ((ViewModelCallForwarding)BindingContext);
            // Acts only when the changed property is ShouldHideKeyboard, its new value is true,
            // and an entry has been edited.
            if (string.Equals(e.PropertyName, nameof(ViewModelCallForwarding.ShouldHideKeyboard)) && viewModelCallForwarding.ShouldHideKeyboard && _lastChangedEntry is not null)
            {
                _lastChangedEntry.IsEnabled = false;
                _lastChangedEntry.IsEnabled = true;
            }
        }

        #endregion
    }
}
