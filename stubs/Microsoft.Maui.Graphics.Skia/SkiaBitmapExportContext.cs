// Stand-in for Microsoft.Maui.Graphics.Skia's SkiaBitmapExportContext: a SkiaSharp surface of the
// given size whose Canvas draws on it and whose SKImage is a snapshot of what was drawn.
using SkiaSharp;

namespace Microsoft.Maui.Graphics.Skia
{
	public class SkiaBitmapExportContext : IDisposable
	{
		private readonly SKSurface surface;

		public SkiaBitmapExportContext(int width, int height, float displayScale, int dpi = 72, bool disposeBitmap = true, bool transparent = true)
		{
			surface = SKSurface.Create(new SKImageInfo(width, height));
			surface.Canvas.Clear(transparent ? SKColors.Transparent : SKColors.White);
			surface.Canvas.Scale(displayScale);
			Canvas = new SkiaCanvas(surface.Canvas) { DisplayScale = displayScale };
		}

		public ICanvas Canvas { get; }

		/// <summary>
		/// A new snapshot on each read, so a caller may dispose it.
		/// </summary>
		public SKImage SKImage => surface.Snapshot();

		public void Dispose()
		{
			surface.Dispose();
		}
	}
}
