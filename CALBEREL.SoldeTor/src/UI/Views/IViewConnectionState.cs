/*
 * Lets a view receive the current connection state.
 */
using CALBEREL.SoldeTor.Net;

namespace CALBEREL.SoldeTor.UI.Views {
	public interface IViewConnectionState {
		void SetConnectionState(ConnectionStates connectionState);
	}
}
