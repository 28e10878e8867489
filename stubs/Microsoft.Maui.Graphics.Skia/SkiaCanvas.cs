// Stand-in for Microsoft.Maui.Graphics.Skia's canvas: draws with SkiaSharp the fills, strings, string
// measuring, lines and images that the receipt pages use; other calls throw NotSupportedException.
using System.Numerics;
using Microsoft.Maui.Graphics.Text;
using SkiaSharp;

namespace Microsoft.Maui.Graphics.Skia
{
	public class SkiaCanvas : ICanvas
	{
		private readonly SKCanvas canvas;

		public SkiaCanvas(SKCanvas canvas)
		{
			this.canvas = canvas;
		}

		public float DisplayScale { get; set; } = 1;
		public float StrokeSize { get; set; } = 1;
		public float MiterLimit { get; set; } = 10;
		public Color StrokeColor { get; set; } = Colors.Black;
		public LineCap StrokeLineCap { get; set; }
		public LineJoin StrokeLineJoin { get; set; }
		public float[]? StrokeDashPattern { get; set; }
		public float StrokeDashOffset { get; set; }
		public Color FillColor { get; set; } = Colors.White;
		public Color FontColor { get; set; } = Colors.Black;
		public IFont Font { get; set; } = Graphics.Font.Default;
		public float FontSize { get; set; } = 12;
		public float Alpha { get; set; } = 1;
		public bool Antialias { get; set; } = true;
		public BlendMode BlendMode { get; set; }

		public void FillRectangle(float x, float y, float width, float height)
		{
			using var paint = new SKPaint { Color = ToSK(FillColor), IsAntialias = Antialias, Style = SKPaintStyle.Fill };
			canvas.DrawRect(x, y, width, height, paint);
		}

		public void DrawLine(float x1, float y1, float x2, float y2)
		{
			using var paint = new SKPaint { Color = ToSK(StrokeColor), IsAntialias = Antialias, Style = SKPaintStyle.Stroke, StrokeWidth = StrokeSize };
			if (StrokeDashPattern is { Length: > 0 })
			{
				// The pattern counts in stroke widths.
				paint.PathEffect = SKPathEffect.CreateDash(StrokeDashPattern.Select(d => d * StrokeSize).ToArray(), StrokeDashOffset);
			}
			canvas.DrawLine(x1, y1, x2, y2, paint);
		}

		/// <summary>
		/// y is the baseline; x is the left edge, the centre or the right edge as the alignment says.
		/// </summary>
		public void DrawString(string value, float x, float y, HorizontalAlignment horizontalAlignment)
		{
			using var font = ToSKFont(Font, FontSize, value);
			using var paint = new SKPaint { Color = ToSK(FontColor), IsAntialias = Antialias };
			var align = horizontalAlignment switch
			{
				HorizontalAlignment.Center => SKTextAlign.Center,
				HorizontalAlignment.Right => SKTextAlign.Right,
				_ => SKTextAlign.Left,
			};
			canvas.DrawText(value, x, y, align, font, paint);
		}

		public SizeF GetStringSize(string value, IFont font, float fontSize)
		{
			using var skFont = ToSKFont(font, fontSize, value);
			return new SizeF(skFont.MeasureText(value), fontSize);
		}

		/// <summary>
		/// Any image is read back through its own PNG encoding.
		/// </summary>
		public void DrawImage(IImage image, float x, float y, float width, float height)
		{
			using var ms = new MemoryStream();
			image.Save(ms, ImageFormat.Png);
			ms.Position = 0;
			using var img = SKImage.FromEncodedData(ms);
			canvas.DrawImage(img, new SKRect(x, y, x + width, y + height), new SKSamplingOptions(SKFilterMode.Linear));
		}

		private SKColor ToSK(Color color)
		{
			return new SKColor((byte)(color.Red * 255), (byte)(color.Green * 255), (byte)(color.Blue * 255), (byte)(color.Alpha * Alpha * 255));
		}

		/// <summary>
		/// A face that lacks the text's glyphs (say, Chinese in a Latin font) gives way to one the
		/// system matches for the first missing character.
		/// </summary>
		private static SKFont ToSKFont(IFont font, float size, string text)
		{
			var style = new SKFontStyle(font.Weight, (int)SKFontStyleWidth.Normal, font.StyleType == FontStyleType.Normal ? SKFontStyleSlant.Upright : SKFontStyleSlant.Italic);
			var skFont = new SKFont(SKTypeface.FromFamilyName(font.Name, style) ?? SKTypeface.Default, size);
			var missing = text.EnumerateRunes().FirstOrDefault(r => skFont.GetGlyph(r.Value) == 0);
			if (missing.Value != 0)
			{
				skFont.Typeface = SKFontManager.Default.MatchCharacter(font.Name, style, null, missing.Value) ?? skFont.Typeface;
			}
			return skFont;
		}

		/// <summary>
		/// These calls throw in this stub, while the Microsoft.Maui.Graphics.Skia canvas draws and
		/// fills rectangles, ellipses, arcs and paths, clips, transforms, and saves and restores
		/// state; a receipt page that uses any of them fails here.
		/// </summary>
		public void SetFillPaint(Paint paint, RectF rectangle) => throw new NotSupportedException();
		public void SetShadow(SizeF offset, float blur, Color color) => throw new NotSupportedException();
		public void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise, bool closed) => throw new NotSupportedException();
		public void DrawRectangle(float x, float y, float width, float height) => throw new NotSupportedException();
		public void DrawRoundedRectangle(float x, float y, float width, float height, float cornerRadius) => throw new NotSupportedException();
		public void DrawEllipse(float x, float y, float width, float height) => throw new NotSupportedException();
		public void DrawPath(PathF path) => throw new NotSupportedException();
		public void FillArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise) => throw new NotSupportedException();
		public void FillRoundedRectangle(float x, float y, float width, float height, float cornerRadius) => throw new NotSupportedException();
		public void FillEllipse(float x, float y, float width, float height) => throw new NotSupportedException();
		public void FillPath(PathF path, WindingMode windingMode) => throw new NotSupportedException();
		public void DrawString(string value, float x, float y, float width, float height, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, TextFlow textFlow = TextFlow.ClipBounds, float lineSpacingAdjustment = 0) => throw new NotSupportedException();
		public void DrawText(IAttributedText value, float x, float y, float width, float height) => throw new NotSupportedException();
		public SizeF GetStringSize(string value, IFont font, float fontSize, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment) => throw new NotSupportedException();
		public void ClipPath(PathF path, WindingMode windingMode = WindingMode.NonZero) => throw new NotSupportedException();
		public void ClipRectangle(float x, float y, float width, float height) => throw new NotSupportedException();
		public void SubtractFromClip(float x, float y, float width, float height) => throw new NotSupportedException();
		public void Rotate(float degrees, float x, float y) => throw new NotSupportedException();
		public void Rotate(float degrees) => throw new NotSupportedException();
		public void Scale(float sx, float sy) => throw new NotSupportedException();
		public void Translate(float tx, float ty) => throw new NotSupportedException();
		public void ConcatenateTransform(Matrix3x2 transform) => throw new NotSupportedException();
		/// <summary>
		/// The public canvas keeps a stack of saved states that RestoreState pops; in this stub,
		/// calling SaveState or RestoreState throws.
		/// </summary>
		public void SaveState() => throw new NotSupportedException();
		public bool RestoreState() => throw new NotSupportedException();
		public void ResetState() => throw new NotSupportedException();
	}
}
