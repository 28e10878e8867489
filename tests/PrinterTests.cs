/*
 * Renders receipts and page drawings through the printer library and checks the pixels of the
 * result with SkiaSharp. A helper builds a receipt preview with a chosen number of item lines,
 * checks that the bytes are PNG and decodes them. One test compares preview sizes across line
 * counts. The other draws onto a 200 by 200 bitmap with PageDrawer and samples pixels at spots
 * derived from the drawing arguments.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Skia;
using SkiaSharp;
using vPOSRetailLibrary.PrinterLibrary;
using Xunit;

namespace vPOSRetailLibrary.Tests
{
	public class PrinterTests
	{
		private static SKBitmap Preview(int Lines)
		{
			var printer = new PrinterDrawer("P1", "Receipt Printer", "Welcome", "Shop", "02-1234-5678", "1 Main Road");
			// Only the first item carries an option text. Every item has the same numbers, so the
			// totals passed next grow with Lines; for example, 3 lines give 6.0 and 360.0.
			var items = Enumerable.Range(1, Lines).Select(i => ($"Item {i}", i == 1 ? "Extra Shot" : "", 2.0, 60.0)).ToList();
			printer.SetReceiptData(new DateTime(2026, 12, 13, 10, 30, 0), "AB00000001", Lines, 2.0 * Lines, 120.0 * Lines, items);
			var png = printer.PreView();
			// Checking the PNG signature first makes a wrong output format fail here instead of as
			// a null bitmap after decoding.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
			return SKBitmap.Decode(png);
		}

		[Fact]
		public void PreviewIsAReceiptWideAsThePrinterAndTallAsItsLines()
		{
			using var one = Preview(1);
			using var three = Preview(3);
			// 120 lines run past the 7200 px canvas, which is kept to its full height.
			using var tall = Preview(120);

			Assert.Equal(576, one.Width);
			Assert.Equal(576, three.Width);
			// Each item line adds its name row (36) and its price row (30).
			Assert.Equal(2 * 66, three.Height - one.Height);
			Assert.Equal(7200, tall.Height);
			// The bottom-left corner must stay white, so the receipt leaves a margin below and
			// beside its content.
			Assert.Equal(SKColors.White, one.GetPixel(2, one.Height - 2));
			Assert.Contains(Enumerable.Range(0, 576), x => one.GetPixel(x, 30) != SKColors.White);
		}

		[Fact]
		public void PageDrawerDrawsShiftedLinesDashesCentredStringsAndImages()
		{
			// A display scale of 1 keeps canvas units equal to bitmap pixels, so the coordinates
			// below map directly to pixel positions.
			using var context = new SkiaBitmapExportContext(200, 200, 1, 72, true, false);
			var page = PageDrawer.Create(context.Canvas, new RectF(0, 0, 200, 200), Colors.White);

			// The last argument shifts the line down by 30, which is why y 20 stays white and y 50
			// has ink.
			page.DrawLine(10, 20, 190, 20, 0, 30);
			// This dash is also shifted, by 10, so the samples are taken at y 110; finding both
			// inked and blank pixels there proves the line has gaps.
			page.DrawDashLine(0, 100, 200, 100, 0, 10);
			// The returned next Y is the top plus the row height, 140 + 30 = 170, and the ink
			// midpoint must sit near x 100.
			var nextY = page.DrawStringPageCenter("WWW", 140, 30, true);
			// The 4 by 4 image lands at x 5, y 170. Pixel (6, 172) falls inside it and (6, 176)
			// falls below it.
			page.DrawImage(new PngImage(), 0, 0, 5, 170);

			using var bitmap = SKBitmap.FromImage(context.SKImage);
			Assert.Equal(SKColors.White, bitmap.GetPixel(100, 20));
			Assert.NotEqual(SKColors.White, bitmap.GetPixel(100, 50));
			var dash = Enumerable.Range(0, 200).Select(x => bitmap.GetPixel(x, 110) != SKColors.White).ToList();
			Assert.Contains(true, dash);
			Assert.Contains(false, dash);
			Assert.Equal(170, nextY);
			var ink = Enumerable.Range(0, 200).Where(x => Enumerable.Range(140, 30).Any(y => bitmap.GetPixel(x, y) != SKColors.White)).ToList();
			Assert.InRange((ink.First() + ink.Last()) / 2.0, 97, 103);
			Assert.Equal(new SKColor(255, 0, 0), bitmap.GetPixel(6, 172));
			Assert.Equal(SKColors.White, bitmap.GetPixel(6, 176));
		}

		/// <summary>
		/// A caller's 4 by 4 red image.
		/// </summary>
		private sealed class PngImage : IImage
		{
			public float Width => 4;
			public float Height => 4;
			public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
			{
				using var bitmap = new SKBitmap(4, 4);
				bitmap.Erase(SKColors.Red);
				bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
			}
			/// <summary>
			/// Every member other than size and Save throws, so the test fails if drawing reaches
			/// any of them.
			/// </summary>
			public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1) => throw new NotSupportedException();
			public IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false) => throw new NotSupportedException();
			public IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false) => throw new NotSupportedException();
			public IImage Resize(float width, float height, ResizeMode resizeMode = ResizeMode.Fit, bool disposeOriginal = false) => throw new NotSupportedException();
			public IImage ToPlatformImage() => throw new NotSupportedException();
			public void Draw(ICanvas canvas, RectF dirtyRect) => throw new NotSupportedException();
			public void Dispose() { }
		}
	}
}
