/*
 * Internal choice between picking an existing photo and capturing a new one.
 */
namespace CALBEREL.SoldeTor.UI.Views {
	internal enum AccessPhoto {
		Pick,
		Capture
	}
}
