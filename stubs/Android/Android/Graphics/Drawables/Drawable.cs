// Stand-in for Android.Graphics.Drawables and Shapes: drawables as plain descriptions (colour, shape, bitmap or resource id), and icons.
using Android.Content;

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public int Alpha { get; set; } = 255;
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
		public void SetBounds(int left, int top, int right, int bottom) { Bounds = new Rect(left, top, right, bottom); }
		public Rect Bounds { get; private set; } = new Rect();
		public ColorFilter ColorFilter { get; private set; }
		public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
		public void ClearColorFilter() => ColorFilter = null;
		/// <summary>
		/// Tint here replaces the colour filter with a SrcIn filter, whereas Android keeps tint and
		/// colour filter apart.
		/// </summary>
		public void SetTint(int tintColor) => ColorFilter = new PorterDuffColorFilter(new Color(tintColor), PorterDuff.Mode.SrcIn);
		public Drawable Mutate() => this;
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable() { }
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; set; }
	}

	/// <summary>A drawable resource of the app, by id.</summary>
	public class ResourceDrawable : Drawable
	{
		public ResourceDrawable(int id) { Id = id; }
		public int Id { get; }
		public string Name => Android.Host.AppResources.NameOf(Id)?.name;
		public override string ToString() => "@drawable/" + Name;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		/// <summary>
		/// The resources are ignored, so no density scaling is applied, unlike Android, which sets
		/// the target density from them.
		/// </summary>
		public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap?.Width ?? -1;
		public override int IntrinsicHeight => Bitmap?.Height ?? -1;
	}

	public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

	public class GradientDrawable : Drawable
	{
		public GradientDrawable() { }
		public ShapeType Shape { get; private set; }
		public float CornerRadius { get; private set; }
		public int Color { get; private set; }
		public int StrokeWidth { get; private set; }
		public int StrokeColor { get; private set; }
		public void SetShape(ShapeType shape) => Shape = shape;
		public void SetCornerRadius(float radius) => CornerRadius = radius;
		public void SetColor(int argb) => Color = argb;
		public void SetColor(Graphics.Color color) => Color = color.ToArgb();
		public void SetStroke(int width, Graphics.Color color) { StrokeWidth = width; StrokeColor = color.ToArgb(); }
	}

	public class ShapeDrawable : Drawable
	{
		public ShapeDrawable() { }
		public ShapeDrawable(Shapes.Shape shape) { Shape = shape; }
		public Shapes.Shape Shape { get; set; }
		public Paint Paint { get; } = new Paint();
		public void SetIntrinsicWidth(int width) => width_ = width;
		public void SetIntrinsicHeight(int height) => height_ = height;
		int width_ = -1, height_ = -1;
		public override int IntrinsicWidth => width_;
		public override int IntrinsicHeight => height_;
	}

	public class Icon : Java.Lang.Object
	{
		Icon(int resId, Bitmap bitmap) { ResId = resId; Bitmap = bitmap; }
		public int ResId { get; }
		public Bitmap Bitmap { get; }
		/// <summary>
		/// The context is ignored, where Android records its package name.
		/// </summary>
		public static Icon CreateWithResource(Context context, int resId) => new Icon(resId, null);
		public static Icon CreateWithBitmap(Bitmap bits) => new Icon(0, bits);
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object { }
	public class OvalShape : Shape { }
	public class RectShape : Shape { }
}
