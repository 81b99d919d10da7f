/*
 * Builds a modal page whose call rows are created in code rather than in XAML. Each row binds to
 * its item's PartnerAvatar, Partner, Header, FontSize and Opacity properties, placing the avatar
 * and name at the start and the header text at the end.
 */
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Resources;
using CALBEREL.SoldeTor.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace CALBEREL.SoldeTor.UI.Views
{
	public partial class ViewSoftphoneCall : ContentPage, IModalPage
	{
		/// <summary>
		/// The call screen over ViewModelSoftphone; each call of the softphone is a row built by
		/// LoadDataTemplate.
		/// </summary>
		public ViewSoftphoneCall()
		{
			// This must run first so that StackLayoutCalls, declared in XAML, exists before the
			// template is attached.
			InitializeComponent();

			// The factory runs once for each bound item, so every row gets its own controls, whose
			// bindings resolve against that item.
			BindableLayout.SetItemTemplate(StackLayoutCalls, new DataTemplate(LoadDataTemplate));
		}

		object LoadDataTemplate()
		{
			// The image is clipped by a circle whose radius of 18 is half its 36 width.
			var partnerAvatar = new Image
			{
				HeightRequest = 36,
				WidthRequest = 36,
				Clip = new EllipseGeometry { Center = new Point(18, 25), RadiusX = 18.0, RadiusY = 18.0 },
			};
			partnerAvatar.SetBinding(Image.SourceProperty, "PartnerAvatar");

			var partnerLabel = new Label
			{
				TextColor = Colors.SoftphoneInfoColor,
				BackgroundColor = Colors.SoftPhoneBackground,
				VerticalTextAlignment = TextAlignment.Center,
				Padding = new Thickness(3),
				VerticalOptions = LayoutOptions.Center
			};
			partnerLabel.SetBinding(Label.TextProperty, "Partner");
			// Font size is bound per item, so each row can scale its text separately.
			partnerLabel.SetBinding(Label.FontSizeProperty, "FontSize");

			var headerLabel = new Label
			{
				TextColor = Colors.SoftphoneInfoColor,
				BackgroundColor = Colors.SoftPhoneBackground,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
				Padding = new Thickness(3),
				VerticalOptions = LayoutOptions.Center
			};
			headerLabel.SetBinding(Label.TextProperty, "Header", BindingMode.OneWay);
			headerLabel.SetBinding(Label.FontSizeProperty, "FontSize");

			// SpaceBetween pushes the avatar and name group to the start and the header label to
			// the end.
			var flexLayout = new FlexLayout
			{
				BackgroundColor = Colors.SoftPhoneBackground,
				Padding = new Thickness(25, 1),
				JustifyContent = FlexJustify.SpaceBetween,
				Children =
				{
					new StackLayout
					{
						HeightRequest = 50,
						BackgroundColor = Colors.SoftPhoneBackground,
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							partnerAvatar,
							partnerLabel
						}
					},
					headerLabel
				}
			};
			// Binding Opacity on the flex layout dims the whole row at once, both the avatar side
			// and the header.
			flexLayout.SetBinding(VisualElement.OpacityProperty, "Opacity");

			// The factory returns object because DataTemplate's constructor takes a Func<object>.
			return (
				new Grid
				{
					HorizontalOptions = LayoutOptions.Fill,
					BackgroundColor = Colors.SoftPhoneBackground,
					Children =
					{
						flexLayout
					}
				}
			);
		}
	}
}
