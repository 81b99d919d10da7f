using System;

namespace CALBEREL.SoldeTor.BarCodeScanner
{
	/// <summary>
	/// The class <see cref="CALBEREL.SoldeTor.BarCodeScanner.ToleranceEventArgs"/> defines the properties of the Event args <see cref="CALBEREL.SoldeTor.BarCodeScanner.ToleranceEventArgs.Tolerance"/> and <see cref="CALBEREL.SoldeTor.BarCodeScanner.IZXingHelper.ToleranceIdentified"/>.
	/// </summary>
	public class ToleranceEventArgs : EventArgs
	{
		/// <summary>
		/// Die aktuelle Toleranz für die Eigendarstellung.
		/// </summary>
		public Double Tolerance { get; set; }
	}
}
