using System;

namespace SoldeTor.Utility.Server.Models
{
    /// <summary>
    /// <see cref="AvatarData"/> contains Image and Id.
    /// </summary>
    public readonly struct AvatarData //"readonly" granted that fields are immutable.
    {
        /// <summary>
        /// An empty "AvatarData" structure.
        /// </summary>
        public static readonly AvatarData Empty = new AvatarData(string.Empty, Array.Empty<byte>());

        /// <summary>
        /// Identifier of the avatar (can be <see cref="string.Empty"/>)
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Image data (can be <see cref="Array.Empty{T}"/>)
        /// </summary>
        public byte[] Image { get; }

        /// <summary>
        /// Indicates if an image data is available.
        /// </summary>
        public bool HasImage => Image?.Length > 0;

        /// <summary>
        /// Creates an instance of <see cref="AvatarData"/>
        /// </summary>
        public AvatarData(string id, byte[] image)
        {
            Id = id;
            Image = image;
        }
    }
}
