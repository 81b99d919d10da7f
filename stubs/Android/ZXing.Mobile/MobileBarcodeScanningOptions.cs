// Stand-in for ZXing.Net.Mobile (not served): the scanning options, over the served ZXing.Net.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
	/// <summary>A resolution the camera offers.</summary>
	public class CameraResolution
	{
		public int Width { get; set; }
		public int Height { get; set; }
	}

	/// <summary>Picks the camera resolution to scan with from the ones the camera offers.</summary>
	public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

	public class MobileBarcodeScanningOptions
	{
		public MobileBarcodeScanningOptions()
		{
			PossibleFormats = new List<BarcodeFormat>();
		}

		public bool? AutoRotate { get; set; }
		public List<BarcodeFormat> PossibleFormats { get; set; }
		public bool? UseFrontCameraIfAvailable { get; set; }
		public bool UseNativeScanning { get; set; }
		public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
	}
}
