/*
 * Draws receipt-style text, lines and images onto a Microsoft.Maui.Graphics canvas with top-left
 * positioning and simple vertical flow. Construction fills the page rectangle with the background
 * colour and sets antialiasing, black text and size 16. Text methods return the Y just below what
 * they drew, so callers chain calls down the page.
 */
namespace vPOSRetailLibrary.PrinterLibrary
{
	using Microsoft.Maui.Graphics;
	using Microsoft.Maui.Graphics.Skia;
	using vPOSCoreDataAccess.ObjectLayer.Schema;

	public class PageDrawer : IDrawable
	{
		protected RectF PageRect { get; private set; }
		protected Color PageFillColor { get; private set; }
		protected ICanvas Canvas { get; private set; }

		/// <summary>
		/// Default page is 576 wide by 8000 high on a WhiteSmoke background.
		/// </summary>
		public static PageDrawer Create(ICanvas Canvas)
		{
			return new PageDrawer(Canvas,
				new RectF(0, 0, 576, 8000),
				Colors.WhiteSmoke);
		}
		public static PageDrawer Create(ICanvas Canvas, RectF PageRect, Color PageFillColor)
		{
			return new PageDrawer(Canvas, PageRect, PageFillColor);
		}

		protected PageDrawer(ICanvas Canvas, RectF PageRect, Color PageFillColor)
		{
			this.Canvas = Canvas;
			this.PageRect = PageRect;
			this.PageFillColor = PageFillColor;
			// The background is filled before the font defaults are set, so it is painted once at
			// construction.
			Draw(Canvas, PageRect);

			this.Canvas.Antialias = true;
			this.Canvas.FontColor = Colors.Black;
			this.Canvas.FontSize = 16;
		}

		/// <summary>
		/// Fills the given rectangle using the stored Canvas, not the canvas argument.
		/// </summary>
		public void Draw(ICanvas canvas, RectF dirtyRect)
		{
			//----------------------------------------------
			// Begin of Public Subroutine
			// Method Name：Draw
			// ACCEPT：IDrawable接口
			//----------------------------------------------

			// 填滿背景
			Canvas.FillColor = PageFillColor;
			Canvas.FillRectangle(dirtyRect);
		}


		public static IFont GetChineseFont(bool isBold = false)
		{
			int wgt = (isBold) ? 700 : 400;
			return new Font("Microsoft JhengHei", wgt, FontStyleType.Normal);
		}
		
		/// <summary>
		/// PosY is the top of the line; the text baseline is drawn at PosY+FontSize and that value
		/// is returned, e.g. PosY 100 at size 30 returns 130. The x and y offsets move the drawing
		/// but not the returned Y.
		/// </summary>
		public float DrawString(string text, float PosX, float PosY, float FontSize, bool Bold = false, float x = 0, float y = 0, HorizontalAlignment horizontalAlignment= HorizontalAlignment.Left)
		{
			var returnY = PosY;
			Canvas.Font = GetChineseFont(Bold);
			Canvas.FontSize = FontSize;
			returnY += FontSize;
			Canvas.DrawString(text, PosX + x, PosY + y + FontSize, horizontalAlignment);
			return returnY;
		}

		/// <summary>
		/// An empty FontName uses the library default font. Text is drawn at PosY+y without adding
		/// the font size, unlike DrawString.
		/// </summary>
		public float DrawStringAutoSize(string text, float PosX, float PosY, float FontSize, float width, string FontName = "", bool Bold = false, float x = 0, float y = 0)
		{
			int wgt = (Bold) ? 700 : 400;
			Font _font = new Font((FontName == "") ? Font.Default.Name : FontName, wgt, FontStyleType.Normal);
			Canvas.FontSize = FontSize;
			Canvas.Font = _font;
			var size = Canvas.GetStringSize(text, _font, FontSize);
			// The font is scaled so the measured width matches the target width. For example, text
			// measuring 200 wide at size 20 with width 100 gets size 10. The returned Y advances
			// by that new size. Empty text measures 0 wide and keeps FontSize.
			var returnY = PosY + (Canvas.FontSize = (size.Width > 0) ? FontSize * width / size.Width : FontSize);
			Canvas.DrawString(text, PosX + x, PosY + y, HorizontalAlignment.Left);
			return returnY;
		}

		public float DrawStringPageCenter(string text,  float PosY, float FontSize, bool Bold = false, float x = 0, float y = 0)
		{
			// Centers on half the page width, 288 for a 576-wide page.
			return DrawString(text, PageRect.Width / 2, PosY, FontSize, Bold, x, y, HorizontalAlignment.Center);
		}
		public void DrawLine(float PosX1, float PosY1, float PosX2, float PosY2, float x = 0, float y = 0, float[] strokeDashPattern=null)
		{
			// Stroke is reset each call, so a dash pattern never carries over; a null pattern
			// draws a solid 1-pixel black line.
			Canvas.ResetStroke();
			Canvas.FontSize = 1;
			Canvas.StrokeColor = Colors.Black;
			Canvas.StrokeSize = 1;
			Canvas.StrokeDashPattern = strokeDashPattern;
			Canvas.DrawLine(PosX1 + x, PosY1 + y, PosX2 + x, PosY2 + y);
		}
		public void DrawDashLine(float PosX1, float PosY1, float PosX2, float PosY2, float x = 0, float y = 0)
		{
			// Six units drawn, four left blank, repeating.
			DrawLine(PosX1, PosY1, PosX2, PosY2, x, y,new float[] {6,4});
		}

		public void DrawImage(IImage img, float PosX, float PosY, float x = 0, float y = 0, float width = 0, float height = 0)
		{
			// A width or height of 0 or less falls back to the image's own size.
			var _width = (width > 0) ? width : img.Width;
			var _height = (height > 0) ? height : img.Height;

			Canvas.DrawImage(img, PosX + x, PosY + y, _width, _height);
		}

	}
}
