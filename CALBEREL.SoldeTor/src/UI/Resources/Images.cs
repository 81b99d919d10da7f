using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Resources
{
    /// <summary>
    /// Centralises image resources used and makes them accessable in Xaml.
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// The file name comes from Base.UI, and a new source is created on every read.
        /// </summary>
        public static ImageSource ActivityIndicator => ImageSource.FromFile(Base.UI.ACTIVITY_INDICATOR_FILENAME);
    }
}
