using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Controls
{
    /// <summary>
    /// Label that can be defined relatively to predefined sizes
    /// </summary>
    public class Label : Xamarin.Forms.Label
    {
        // Fields

        /// <summary>
        /// Bindable property for FontNamedSize.
        /// </summary>
        public static readonly BindableProperty FontNamedSizeProperty =
            BindableProperty.Create(
                propertyName: nameof(FontNamedSize),
                returnType: typeof(NamedSize),
                declaringType: typeof(Label),
                defaultValue: NamedSize.Default,
                propertyChanged: OnFontNamedSizePropertyChanged);

        // Properties

        /// <summary>
        /// Gets or sets the font named size. This is a bindable property.
        /// </summary>
        /// <value>The font named size.</value>
        public new NamedSize FontNamedSize
        {
            get
            {
                return (NamedSize)this.GetValue(FontNamedSizeProperty);
            }

            set
            {
                this.SetValue(FontNamedSizeProperty, value);
            }
        }

        // Methods

        private static void OnFontNamedSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A bindable object that is not this Label type is ignored.
            var currentLabel = bindable as Label;
            if (currentLabel is not null)
            {
                // FontSize is recomputed only when the named size changes. The NamedSize.Default
                // default does not fire this, and setting FontSize directly later overrides it.
                currentLabel.FontSize = Xamarin.Forms.Device.GetNamedSize(currentLabel.FontNamedSize, typeof(Label));
            }
        }
    }
}
