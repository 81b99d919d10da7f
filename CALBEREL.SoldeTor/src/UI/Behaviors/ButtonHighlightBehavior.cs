/*
 * Recolours an attached button while it is held. The Pressed handler paints both its background
 * and its border with HighlightColor, and the Released handler sets both to transparent.
 */
namespace CALBEREL.SoldeTor.UI.Behaviors
{
    using Xamarin.Forms;

    public class ButtonHighlightBehavior : Behavior<Xamarin.Forms.Button>
    {
        public ButtonHighlightBehavior()
        {
            // Default used until HighlightColor is set.
            HighlightColor = Color.DarkSlateGray;
        }

        public Color HighlightColor { get; set; }

        protected override void OnAttachedTo(Xamarin.Forms.Button button)
        {
            base.OnAttachedTo(button);

            button.Pressed += Button_Pressed;
            button.Released += Button_Released;
        }

        protected override void OnDetachingFrom(Xamarin.Forms.Button button)
        {
            button.Pressed -= Button_Pressed;
            button.Released -= Button_Released;
            base.OnDetachingFrom(button);
        }

        void Button_Pressed(object sender, System.EventArgs e)
        {
            ((Xamarin.Forms.Button)sender).BackgroundColor = ((Xamarin.Forms.Button)sender).BorderColor = HighlightColor;
        }

        /// <summary>
        /// Release does not put back the colours the button had before the press; both become
        /// transparent.
        /// </summary>
        void Button_Released(object sender, System.EventArgs e)
        {
            ((Xamarin.Forms.Button)sender).BackgroundColor = ((Xamarin.Forms.Button)sender).BorderColor = Color.Transparent;
        }
    }
}
