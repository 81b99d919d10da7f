using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CALBEREL.SoldeTor.Environment
{
    /// <summary>
    /// Enthält Kamera photo capture
    /// </summary>
    public class CameraPhotoCapture
    {
        private static CameraPhotoCapture _instance;

        /// <summary>
        /// Ruft die Instance ab oder legt sie fest.
        /// </summary>
        public static CameraPhotoCapture Instance
        {
            // Created lazily on the first get. The setter can replace it, and CapturePhotoAsync is
            // virtual, so a replacement can change how photos are taken.
            get { return _instance ?? (_instance = new CameraPhotoCapture()); }
            set { _instance = value; }
        }

        /// <summary>
        /// Erfasst Foto async
        /// </summary>
        /// <returns>The photo async.</returns>
        public virtual Task<FileResult> CapturePhotoAsync()
        {
            // Null passes no picker options.
            return MediaPicker.CapturePhotoAsync(null);
        }
    }
}
