/*
 * Lets a view expose the list of WebViewUI controls it hosts.
 */
using CALBEREL.SoldeTor.UI.Controls;
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.UI.Views {
	public interface IViewWebView {
		List<WebViewUI> WebViews { get; }
	}
}
