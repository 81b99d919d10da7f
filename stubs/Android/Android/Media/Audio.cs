// Stand-in for Android.Media (the part the app's head uses): audio attributes, ringtone URIs, the audio manager's mode and routes.
using System;

namespace Android.Media
{
	public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }
	public enum AudioUsageKind { Unknown = 0, Media = 1, VoiceCommunication = 2, VoiceCommunicationSignalling = 3, Alarm = 4, Notification = 5, NotificationRingtone = 6 }
	[Flags] public enum AudioFlags { None = 0, AudibilityEnforced = 1, LowLatency = 256 }
	public enum Mode { Normal = 0, Ringtone = 1, InCall = 2, InCommunication = 3 }
	public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }
	public enum Stream { Null = -1, VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5, Dtmf = 8 }
	public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

	public class AudioAttributes : Java.Lang.Object
	{
		public AudioContentType ContentType { get; private set; }
		public AudioUsageKind Usage { get; private set; }
		public AudioFlags Flags { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly AudioAttributes a = new AudioAttributes();
			public Builder SetContentType(AudioContentType contentType) { a.ContentType = contentType; return this; }
			public Builder SetUsage(AudioUsageKind usage) { a.Usage = usage; return this; }
			public Builder SetFlags(AudioFlags flags) { a.Flags = flags; return this; }
			/// <summary>
			/// The stream type is dropped, so Usage and ContentType stay as set. Android derives
			/// them from the stream type.
			/// </summary>
			public Builder SetLegacyStreamType(Stream streamType) => this;
			public AudioAttributes Build() => a;
		}
	}

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Ringtone ? "ringtone" : type == RingtoneType.Alarm ? "alarm_alert" : "notification_sound"));
		public static Ringtone GetRingtone(Android.Content.Context context, Android.Net.Uri uri) => new Ringtone(uri);
	}

	/// <summary>A ringtone: playing or not, as the stand-in's speaker reports it.</summary>
	public class Ringtone : Java.Lang.Object
	{
		internal Ringtone(Android.Net.Uri uri) { Uri = uri; }
		public Android.Net.Uri Uri { get; }
		public bool IsPlaying { get; private set; }
		public bool Looping { get; set; }
		public AudioAttributes AudioAttributes { get; set; }
		public void Play() { IsPlaying = true; Android.Host.AndroidHost.Record("sound", Uri.ToString()); }
		public void Stop() => IsPlaying = false;
	}

	public class AudioManager : Java.Lang.Object
	{
		public Mode Mode { get; set; }
		public RingerMode RingerMode { get; set; } = RingerMode.Normal;
		public bool SpeakerphoneOn { get; set; }
		public bool MicrophoneMute { get; set; }
		public bool BluetoothScoOn { get; set; }
		public bool WiredHeadsetOn { get; set; }
		public bool IsBluetoothScoOn => BluetoothScoOn;
		public bool IsSpeakerphoneOn => SpeakerphoneOn;
		public bool IsMusicActive => false;
		public void StartBluetoothSco() => BluetoothScoOn = true;
		public void StopBluetoothSco() => BluetoothScoOn = false;
		/// <summary>
		/// These are fixed values whatever the stream: volume 5 of a maximum 7. Android reports
		/// each stream's own level and range.
		/// </summary>
		public int GetStreamVolume(Stream streamType) => 5;
		public int GetStreamMaxVolume(Stream streamType) => 7;

		public const string PropertyOutputFramesPerBuffer = "android.media.property.OUTPUT_FRAMES_PER_BUFFER";
		public const string PropertyOutputSampleRate = "android.media.property.OUTPUT_SAMPLE_RATE";
		public static AudioManager FromContext(Android.Content.Context context) => context?.GetSystemService(Android.Content.Context.AudioService) as AudioManager;
		public string GetProperty(string key) => key == PropertyOutputFramesPerBuffer ? "192" : key == PropertyOutputSampleRate ? "48000" : null;
	}
}
