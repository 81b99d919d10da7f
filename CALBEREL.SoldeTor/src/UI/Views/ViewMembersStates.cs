/*
 * Modes of the members view: details, members list, or member selection.
 */
namespace CALBEREL.SoldeTor.UI.Views {
	public enum ViewMembersStates {
		Details, Members, SelectMembers
	}
}
