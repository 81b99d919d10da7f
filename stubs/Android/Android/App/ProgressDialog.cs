// Stand-in for Android.App.ProgressDialog: a dialog with a title and a message that the screen shows while work runs.
using Android.Content;

namespace Android.App
{
	public class ProgressDialog : Dialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public string Message { get; private set; }
		public void SetMessage(string message) => Message = message;
		public override string Describe() => $"ProgressDialog '{Title}': {Message}";
	}
}
