using System;

namespace CALBEREL.SoldeTor.UI.Controls {
	/// <summary>
	/// Kind of call transfer.
	/// </summary>
	public enum Relayers {
		Unknown, Consultation, Redirect
	}

	/// <summary>
	/// Flags; the value 4 is not used.
	/// </summary>
	[Flags]
	public enum WebViewOptions {
		None = 0,
		AdjustToKeyboardByAdaptingWebViewBottomContentInset = 1,
		AdjustToKeyboardByAdaptingViewHeight = 2,
        TakeBottomMarginIntoAccountWhenAdjustingToKeyboard = 8,
        ScrollEnabled = 16,
        ScrollToBottomWhenKeyboardWillShow = 32
	}
}
