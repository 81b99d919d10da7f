// Stand-in for ZXing.Net.Mobile.Forms (not served): a scanner view that decodes the camera frames the platform hands it with the served ZXing.Net.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
	public delegate void ScanResultDelegate(Result result);

	public class ZXingScannerView : View
	{
		private bool isScanning;

		public ZXingScannerView()
		{
			Options = new MobileBarcodeScanningOptions();
			AvailableResolutions = new List<CameraResolution>();
		}

		public event ScanResultDelegate OnScanResult;

		public MobileBarcodeScanningOptions Options { get; set; }

		/// <summary>Whether decoded frames are reported.</summary>
		public bool IsAnalyzing { get; set; }

		/// <summary>Whether the camera runs; starting it picks the resolution through the options' selector.</summary>
		public bool IsScanning
		{
			get { return isScanning; }
			set
			{
				if (value && !isScanning)
					SelectedResolution = Options?.CameraResolutionSelector?.Invoke(AvailableResolutions) ?? AvailableResolutions.FirstOrDefault();
				isScanning = value;
			}
		}

		public bool IsTorchOn { get; private set; }

		/// <summary>The resolutions the platform's camera offers.</summary>
		public List<CameraResolution> AvailableResolutions { get; }

		public CameraResolution SelectedResolution { get; private set; }

		public int AutoFocusRequests { get; private set; }

		public void AutoFocus()
		{
			AutoFocusRequests++;
		}

		public void ToggleTorch()
		{
			IsTorchOn = !IsTorchOn;
		}

		/// <summary>
		/// The platform hands a camera frame. While scanning and analyzing, the frame is decoded with
		/// the options' formats; a found code is reported through OnScanResult and returned.
		/// </summary>
		public Result ProcessFrame(LuminanceSource frame)
		{
			if (!IsScanning || !IsAnalyzing || !IsEnabled || frame == null)
				return null;

			var reader = new BarcodeReaderGeneric { AutoRotate = Options?.AutoRotate ?? false };
			if (Options?.PossibleFormats != null && Options.PossibleFormats.Count > 0)
				reader.Options.PossibleFormats = Options.PossibleFormats;

			var result = reader.Decode(frame);
			if (result != null)
				OnScanResult?.Invoke(result);
			return result;
		}
	}
}
