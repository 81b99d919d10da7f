/*
 * Wraps a WebView in a one-cell grid together with an activity image and a message label that sit
 * over it. Options and Source are bindable, and their change callbacks copy each new value
 * straight to the inner WebView, so bindings on this control drive the WebView. The image starts
 * fully transparent and the label hidden; this class only builds them and exposes them through
 * properties.
 */
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.UI.Resources;
using CALBEREL.SoldeTor.UI.ViewModels;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Controls
{
    public class WebViewUI : Grid
    {
        /// <summary>
        /// The callbacks run only when a value changes, so while a property stays at its default
        /// (None or null) nothing is copied to the WebView.
        /// </summary>
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(WebViewOptions), typeof(WebViewUI), WebViewOptions.None, propertyChanged: OptionsPropertyChanged);
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebViewUI), null, propertyChanged: SourcePropertyChanged);

        private static void OptionsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is WebViewUI self)
            {
                self.WebView.Options = (WebViewOptions)newValue;
            }
        }

        private static void SourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is WebViewUI self)
            {
                self.WebView.Source = (WebViewSource)newValue;
            }
        }

        public WebViewUI()
        {
            ColumnSpacing = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = GridLength.Star }
            };
            RowSpacing = 0;
            VerticalOptions = LayoutOptions.FillAndExpand;
            // Base size: 18 on screens with a scale of 3 or more, else 15; it sets the label font
            // size and the image top margin, 7 * 18 = 126 or 7 * 15 = 105.
            var dp = Screen.Instance.Scale >= 3 ? 18 : 15;
            ActivityIndicator = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 7 * dp, 0, 0),
                Opacity = 0,
                Source = Images.ActivityIndicator
            };
            Message = new Label
            {
                FontSize = dp,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Margin = new Thickness(15, 0),
                Style = App.GetStyle("LabelLight")
            };
            WebView = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // All three share cell 0,0; children added later are drawn on top, so the image and
            // the label overlay the page.
            Children.Add(WebView, 0, 0);
            Children.Add(ActivityIndicator, 0, 0);
            Children.Add(Message, 0, 0);
        }

        public Image ActivityIndicator { get; private set; }
        public Label Message { get; private set; }
        /// <summary>
        /// Null when the binding context is not a ViewModelMainTabBase.
        /// </summary>
        public ViewModelMainTabBase Model => BindingContext as ViewModelMainTabBase;

        public WebViewOptions Options
        {
            get => (WebViewOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool Reload { get; set; }

        public WebViewSource Source
        {
            get => (WebViewSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public WebView WebView { get; private set; }
    }
}
