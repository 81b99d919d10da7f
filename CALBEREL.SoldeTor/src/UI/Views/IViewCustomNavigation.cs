/*
 * Lets a view expose its own INavigation for pushing and popping pages.
 */
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Views {
	public interface IViewCustomNavigation {
		INavigation CustomNavigation { get; }
	}
}
