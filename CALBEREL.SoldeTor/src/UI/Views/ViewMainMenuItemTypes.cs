/*
 * Items of the main view's menu, with Unknown as the last value.
 */
namespace CALBEREL.SoldeTor.UI.Views {
	public enum ViewMainMenuItemTypes {
		NewChat,
		NewMeeting,
		Settings,
		Softphone,
		SoftphoneDebug,
		NewReminder,
		DeveloperSettings,
		Unknown
	}
}
