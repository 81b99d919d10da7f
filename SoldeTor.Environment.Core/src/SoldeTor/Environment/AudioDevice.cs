/*
 * Describes an audio output device by type and display name, with a generic subclass that adds an
 * identifier of type T. Base equality compares only Type, so devices with different names are
 * equal; the subclass also compares Id and XORs its hash into the hash of Type.
 */
using SoldeTor.Environment;

namespace SoldeTor.Environment
{
    /// <summary>
    /// Class AudioDevice.
    /// </summary>
    public class AudioDevice : IAudioDevice
    {
        /// <summary>
        /// Because base Equals checks only Type, this equals any AudioDevice of
        /// AudioOutput.Default, subclass instances included.
        /// </summary>
        public static readonly IAudioDevice Default = new AudioDevice(AudioOutput.Default, "Default");


        public string Name { get; }

        public AudioOutput Type { get; }

        public AudioDevice(AudioOutput type, string name)
        {
            Type = type;
            Name = name;
        }


        public override string ToString()
        {
            return $"{Name} ({Type})";
        }


        public override bool Equals(object obj)
        {
            return obj is AudioDevice device &&
                   device.Type == Type;
        }

        public override int GetHashCode() => Type.GetHashCode();
    }


    /// <summary>
    /// Class AudioDevice.
    /// </summary>
    public class AudioDevice<T> : AudioDevice
    {
        public T Id { get; }


        public AudioDevice(T id, AudioOutput type, string name) : base(type, name)
        {
            this.Id = id;
        }


        public override string ToString()
        {
            return $"{Name} ({Type}, Id='{Id?.ToString() ?? "<null>"}')";
        }


        public override bool Equals(object obj)
        {
            // Requires the same T, so a base device never equals a subclass one here, though the
            // base Equals accepts it the other way round.
            return obj is AudioDevice<T> device &&
                   device.Type == Type &&
                   Equals(Id, device.Id);
        }

        public override int GetHashCode() => Type.GetHashCode() ^ (Id?.GetHashCode() ?? 0);


    }
}
