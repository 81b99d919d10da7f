/*
 * Reads picture size and text height, and resizes pictures, by default to 1280 at quality 80.
 */
using System.IO;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Graphics {
	public interface IGraphics {
		Size GetPictureSize(Stream stream);
		double MeasureTextHeight(string text, double width, double fontSize);
		Stream ResizePicture(Stream stream, int maxSize = 1280, int quality = 80);
	}
}
