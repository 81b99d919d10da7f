/*
 * Android renderer for every Xamarin.Forms Editor: it sets input colours and the line limit, and
 * takes over the text-insertion action menu. OnElementChanged loads the colours into two fields
 * and registers this renderer as the insertion callback. OnElementPropertyChanged then repaints
 * the background from those fields on every property change, based on the native enabled state.
 * Android calls OnPrepareActionMode to show Paste on a chat view when the shared Clipboard holds
 * images or strings. When Paste is clicked there and images are present, OnActionItemClicked opens
 * the chat's photo/video attachment view on the main thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.Content;
using Android.Views;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using CALBEREL.SoldeTor.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(CALBEREL.SoldeTor.Android.UI.Controls.EditorRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class EditorRenderer : Xamarin.Forms.Platform.Android.EditorRenderer, global::Android.Views.ActionMode.ICallback
    {
        /// <summary>
        /// Start as Transparent until OnElementChanged loads the real colours, so a property change
        /// before binding paints the background transparent.
        /// </summary>
        private global::Android.Graphics.Color inputBackground;
        private global::Android.Graphics.Color inputBackgroundDisabled;

        public EditorRenderer(Context context) : base(context)
        {
            this.inputBackground = global::Android.Graphics.Color.Transparent;
            this.inputBackgroundDisabled = global::Android.Graphics.Color.Transparent;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            // Only Paste is handled here; every other menu item returns false and keeps its native
            // behaviour.
            if (item.ItemId == global::Android.Resource.Id.Paste)
            {
                var page = NavigationManager.Instance.CurrentView;
                // Pasting into any page other than ViewChat, or with no images on the clipboard,
                // falls through to the native text paste.
                if ((page is ViewChat viewChat) && Clipboard.Instance.HasImages)
                {
                    // If the image stream is null, nothing is opened, but the method still returns
                    // true, so the native paste is skipped as well.
                    Stream image = Clipboard.Instance.Image;
                    if (image != null)
                    {
                        // Marshals the async navigation onto the UI thread; the click returns at
                        // once without waiting for the attachment view.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationManager.Instance.DisplayViewChatAttachmentAddPhotoVideo(viewChat.ChatId, image);
                        });
                    }

                    // returning true => custom action
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returning true lets the insertion action mode be shown; it adds no items of its own.
        /// </summary>
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                inputBackground = Colors.InputBackground.ToAndroid();
                inputBackgroundDisabled = Colors.InputBackgroundDisabled.ToAndroid();

                // Routes the insertion (cursor handle) action mode through this class's ICallback
                // methods.
                Control.CustomInsertionActionModeCallback = this;
                Control.SetTextColor(Colors.Text.ToAndroid());

                if (e.NewElement is SoldeTor.UI.Controls.Editor editor
                    && editor.AutoSize == EditorAutoSizeOption.TextChanges)
                {
                    // A limit of zero or less leaves the native line count unbounded.
                    if (editor.AutoSizeLimit > 0)
                    {
                        Control.SetMaxLines(editor.AutoSizeLimit);
                    }
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Runs for every property change, not only IsEnabled, so the background always follows
            // the current enabled state.
            if (Control.Enabled)
            {
                Control.SetBackgroundColor(inputBackground);
            }
            else
            {
                Control.SetBackgroundColor(inputBackgroundDisabled);
            }
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            if (NavigationManager.Instance.CurrentView is ViewChat)
            {
                if (Clipboard.Instance.HasImages || Clipboard.Instance.HasStrings)
                {
                    // Only forces Paste to be visible; the null checks skip menus without a Paste
                    // item, and the item is never hidden here.
                    menu?.FindItem(global::Android.Resource.Id.Paste)?.SetVisible(true);
                }
            }

            return true;
        }
    }
}
