using Android.App;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Environment.Android
{
    /// <summary>
    /// The app is in the foreground while its process has foreground importance (an activity of it is shown).
    /// </summary>
    public class AppManager : global::SoldeTor.Environment.Core.Environment.AppManager
    {
        public override bool IsInForeground()
        {
            var info = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(info);
            return info.Importance == Importance.Foreground;
        }
    }
}
