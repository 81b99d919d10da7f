using System;

namespace CALBEREL.SoldeTor.BarCodeScanner
{
	/// <summary>
	/// Specifies the interface <see cref="CALBEREL.SoldeTor.BarCodeScanner.IZXingHelper"/> of the class <see cref="CALBEREL.SoldeTor.BarCodeScanner.ZXingHelperiOS"/>.
	/// </summary>
	public interface IZXingHelper
	{
		#region IZXingHelper members

		/// <summary>
		/// Selects the lowest camera resolution that matches the aspect ratio of the display.
		/// </summary>
		/// <param name="availableResolutions">Specifies a list of <see cref="ZXing.Mobile.CameraResolution"/> to be sort.</param>
		ZXing.Mobile.CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(System.Collections.Generic.List<ZXing.Mobile.CameraResolution> availableResolutions);

		/// <summary>
		/// The <see cref="ToleranceIdentified"/> to notify that a tolerance has been identified
		/// </summary>
		event EventHandler ToleranceIdentified;

		#endregion
	}
}
