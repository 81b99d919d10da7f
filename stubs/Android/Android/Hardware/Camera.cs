// Stand-in for Android.Hardware.Camera (the legacy camera API): a camera with a preview size that previews into a surface texture when asked.
namespace Android.Hardware
{
	public class Camera : Java.Lang.Object
	{
		readonly Parameters parameters = new Parameters(new Size(640, 480));

		Camera(int cameraId) { CameraId = cameraId; }

		/// <summary>
		/// Always one camera here, so only id 0 opens; Android reports the device's count.
		/// </summary>
		public static int NumberOfCameras => 1;
		public static Camera Open() => Open(0);
		public static Camera Open(int cameraId) => cameraId >= 0 && cameraId < NumberOfCameras ? new Camera(cameraId) : throw new Java.Lang.RuntimeException("Fail to connect to camera service");

		public int CameraId { get; }
		public Android.Graphics.SurfaceTexture PreviewTexture { get; private set; }
		public bool IsPreviewing { get; private set; }

		public Parameters GetParameters() => parameters;
		public void SetPreviewTexture(Android.Graphics.SurfaceTexture surfaceTexture) => PreviewTexture = surfaceTexture;
		public void StartPreview() => IsPreviewing = true;
		public void StopPreview() => IsPreviewing = false;
		public void Release() => IsPreviewing = false;

		public class Size : Java.Lang.Object
		{
			public Size(int width, int height) { Width = width; Height = height; }
			public int Width { get; }
			public int Height { get; }
		}

		public class Parameters : Java.Lang.Object
		{
			internal Parameters(Size previewSize) { PreviewSize = previewSize; }
			public Size PreviewSize { get; private set; }
			public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);
		}
	}
}
