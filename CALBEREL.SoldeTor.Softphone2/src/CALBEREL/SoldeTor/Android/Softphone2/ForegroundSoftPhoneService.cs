/*
 * Android started service that keeps the CPU running through a partial wake lock while the
 * softphone is active. OnCreate builds the lock, each OnStartCommand acquires it through
 * StartService, and OnDestroy releases it and stops the service through StopService. The
 * _isServiceStarted flag and _lock tie the start and stop paths together.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Net;
using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    [Service(Exported = true)]
    public class ForegroundSoftPhoneService : Service
    {
        private readonly object _lock = new object();
        private PowerManager.WakeLock _wakeLock;
        private bool _isServiceStarted = false;

        public override IBinder OnBind(Intent intent)
        {
            // This is a started service so not supporting binding
            return null;
        }


        public override void OnCreate()
        {
            base.OnCreate();
            LogSoftphone.Instance.Info2("OnCreate in ForegroundSoftPhoneService.");

            PowerManager powerManager = (PowerManager)GetSystemService(Context.PowerService);

            // Keeps the CPU awake.
            _wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "signal:full");
            // With reference counting off, a single Release undoes any number of Acquire calls, so
            // the lock cannot be left held by an unmatched acquire.
            _wakeLock.SetReferenceCounted(false);
        }

        // Called from either the `StartService` or `StartForegroundService` when a service is created.
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            StartService();
            return base.OnStartCommand(intent, flags, startId);
        }


        void StartService()
        {
            try
            {
                // Every StartService or StartForegroundService call arrives here; the flag makes
                // the later ones return without acquiring again.
                if (_isServiceStarted)
                {
                    return;
                }

                LogSoftphone.Instance.Info2("Starting the foreground service task");

                lock (_lock)
                {
                    _isServiceStarted = true;
                    _wakeLock.Acquire();
                }

                LogSoftphone.Instance.Info2("End of the loop for the service");
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        void StopService()
        {
            LogSoftphone.Instance.Info2("Storing the foreground service task");

            try
            {
                lock (_lock)
                {
                    // Release is called only when the lock is actually held, which covers a
                    // destroy that happens without a prior start.
                    if (_wakeLock.IsHeld)
                    {
                        _wakeLock.Release();
                    }

                    _isServiceStarted = false;
                }

                // The notification is removed before StopSelf ends the service.
                StopForeground(StopForegroundFlags.Remove);
                StopSelf();
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        public override void OnDestroy()
        {
            // Clean up and destroy the Android service.
            StopService();
            base.OnDestroy();
        }
    }



}
