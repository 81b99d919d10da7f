using System.IO;

namespace CALBEREL.SoldeTor.Environment
{
    /// <summary>
    /// Contains Clipboard Functions
    /// </summary>
    public abstract class Clipboard : IClipboard
    {
        /// <summary>
        /// Gibt an, ob HasStrings
        /// </summary>
        public abstract bool HasStrings { get; }
        /// <summary>
        /// Gibt an, ob HasImages
        /// </summary>
        public abstract bool HasImages { get; }

        /// <summary>
        /// Gets/Sets the instance.
        /// </summary>
        public static IClipboard Instance { get; set; }

        /// <summary>
        /// Gets/Sets the string.
        /// </summary>
        public abstract string String { get; set; }

        /// <summary>
        /// Gets/Sets the image.
        /// </summary>
        public abstract Stream Image { get; set; }
    }
}
