/*
 * Carries the Android Intent that came with a connectivity change to event subscribers.
 */
using System;
using Android.Content;

namespace CALBEREL.SoldeTor.Android.Net
{
  public class EventArgsConnectivityChanged : EventArgs
  {
    public EventArgsConnectivityChanged(Intent intent)
    {
      Intent = intent;
    }

    public Intent Intent { get; private set; }
  }
}
