/*
 * Executes Uri requests, answering through string or exception callbacks, backed by a settable
 * IJSBridgePlatform, and pushes MultiState call states to the web view.
 */
using CALBEREL.Atlas.Web.ServerPush.Base;
using System;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;

namespace CALBEREL.SoldeTor.Net {
	public interface IJSBridge {
		IJSBridgePlatform JSBridgePlatform {
			get;
			set;
		}

		void Execute(Uri uri, Action<string> onExecuteSucceeded, Action<Exception> onExecuteFailed);
		void NotifyCallServiceStateChangeToWebView(MultiState state);
	}
}
