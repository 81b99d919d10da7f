namespace SoldeTor.Environment
{
    public enum AudioOutput
    {
        /// <summary>
        /// Zero is the default value, so uninitialised fields mean Default.
        /// </summary>
        Default = 0,
        Earpiece,
        LoudSpeaker,
        Bluetooth,
        AirPlay,
        Avb,
        CarAudio,
        WiredOutput
    }

    public enum AudioMode
    {
        InCall,
        Normal
    }

    /// <summary>
    /// One routable device, with the output class it belongs to.
    /// </summary>
    public interface IAudioDevice
    {
        string Name { get; }
        AudioOutput Type { get; }        
    }
}
