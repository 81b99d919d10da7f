using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Controls
{
    /// <summary>
    /// Custom Xamarin.Forms.ListView including a scrolling control
    /// </summary>
    public class ListView : Xamarin.Forms.ListView
    {
        /// <summary>Is scrolling enabled bindable property</summary>
        public static readonly BindableProperty IsScrollingEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsScrollingEnabled),
            returnType: typeof(bool),
            declaringType: typeof(ListView),
            defaultValue: true,
            BindingMode.OneWay);

        /// <summary>Gets or sets a value indicating whether [is scrolling enabled]</summary>
        public bool IsScrollingEnabled
        {
            get
            {
                // The default true leaves scrolling on. Because the binding is one-way, changes
                // made on the control do not flow back to a bound source.
                return (bool)this.GetValue(IsScrollingEnabledProperty);
            }
            set
            {
                this.SetValue(IsScrollingEnabledProperty, value);
            }
        }
    }
}
