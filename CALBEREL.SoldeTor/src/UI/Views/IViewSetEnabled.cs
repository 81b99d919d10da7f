/*
 * Lets a view enable or disable itself, told whether a meeting or conference applies.
 */
namespace CALBEREL.SoldeTor.UI.Views {
	public interface IViewSetEnabled {
		void SetEnabled(bool isEnabled, bool isMeeting, bool isConference);
	}
}
