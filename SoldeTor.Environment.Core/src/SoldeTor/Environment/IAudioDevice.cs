/*
 * Defines audio output routes, an in-call or normal audio mode, and a device as a name plus route
 * type. Alias names map onto the base routes; for example, Speaker and LoudSpeaker are both 2.
 */
namespace SoldeTor.Environment
{
    public enum AudioOutput
    {
        Default = 0,
        Earpiece,
        LoudSpeaker,
        Bluetooth,
        AirPlay,
        Avb,
        CarAudio,
        WiredOutput,

        /// <summary>
        /// The normal route of a call, speaker and microphone of the device.
        /// </summary>
        OutputToSpeakerAndMicrophone = Default,
        Receiver = Earpiece,
        Speaker = LoudSpeaker,
        BtHeadset = Bluetooth,
        BluetoothHeadset = Bluetooth,
        HeadsetBluetooth = Bluetooth,
        Headset = WiredOutput
    }

    public enum AudioMode
    {
        InCall,
        Normal
    }

    public interface IAudioDevice
    {
        string Name { get; }
        AudioOutput Type { get; }        
    }
}
