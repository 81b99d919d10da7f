/*
 * Declares two enums for the UI controls: the kind of a call transfer, and web view options whose
 * values are distinct bits and can be combined.
 */
using System;

namespace CALBEREL.SoldeTor.UI.Controls {
	/// <summary>
	/// Kind of call transfer.
	/// </summary>
	public enum Relayers {
		Unknown, Consultation, Redirect
	}

	/// <summary>
	/// Flags.
	/// </summary>
	[Flags]
	public enum WebViewOptions {
		None = 0,
		AdjustToKeyboardByAdaptingWebViewBottomContentInset = 1,
		AdjustToKeyboardByAdaptingViewHeight = 2,
		AutoSize = 4,
        TakeBottomMarginIntoAccountWhenAdjustingToKeyboard = 8,
        ScrollEnabled = 16,
        ScrollToBottomWhenKeyboardWillShow = 32
	}
}
