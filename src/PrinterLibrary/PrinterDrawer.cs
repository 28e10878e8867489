/*
 * Renders a shop receipt to a PNG with SkiaSharp and either returns it for preview or prints it
 * through System.Drawing on a named Windows printer. The constructor stores shop header text and
 * font sizes, and SetReceiptData supplies the order time, invoice number, totals and item lines.
 * SetReceiptData must be called before PreView or PrintToWindowsPrinter because DrawReceipt walks
 * the items list. DrawReceipt lays content out top-down on a 576-pixel-wide canvas, then crops the
 * image to the height actually used.
 */
using System;
using Microsoft.Maui.Graphics.Skia;
using SkiaSharp;
using Microsoft.Maui.Graphics;

namespace vPOSRetailLibrary.PrinterLibrary
{
	public class PrinterDrawer
	{


		//------------------------
		// Data Memmber
		//------------------------
		private const int ThermalPrinterWidthPx = 576;
		/// <summary>
		/// Tallest receipt the canvas can hold; content past it is lost when cropping.
		/// </summary>
		private const int MaxCanvasHeightPx = 7200;

		public PrinterDrawer(string PrinterId, string PrinterName, string PosTitle, string PosName, string PosPhone, string PosAddress, int UpsideDown = 0, int Spacing = 2)
		{
			this.PrinterId = PrinterId;
			this.PrinterName = PrinterName;
			this.PosTitle = PosTitle;
			this.PosName = PosName;
			this.PosPhone = PosPhone;
			this.PosAddress = PosAddress;
			this.UpsideDown = UpsideDown;
			this.Spacing = Spacing;
			WelcomeFontSize= 60;
			DefaultFontSize= 30;
			TexNumberFontSize = 20;
			OrderTimeFontSize = 16;
			DetailFontSize = 36;
			TotalFontSize = 34;
		}
		public string PrinterId { get; set; }
		public string PrinterName { get; set; }
		public string PosTitle { get; set; }
		public string PosName { get; set; }
		public string PosPhone { get; set; }
		public string PosAddress { get; set; }
		public int UpsideDown { get; set; }
		public int Spacing { get; set; }

		public float WelcomeFontSize { get; set; }
		public float DefaultFontSize { get; set; }
		public float TexNumberFontSize { get; set; }
		public float OrderTimeFontSize { get; set; }
		public float DetailFontSize { get; set; }
		public float TotalFontSize { get; set; }
		public DateTime OrderTime { get; private set; }
		public string TexNumber { get; private set; }
		public int ItemCount { get; private set; }
		public double TotalQty { get; private set; }
		public double TotalAmount { get; private set; }
		/// <summary>
		/// Each line: name, an optional second text, quantity and unit price.
		/// </summary>
		public List<(
			string name,
			string c1,
			double quantity,
			double price
			)
		> items { get; private set; }

		public void SetReceiptData(
			DateTime OrderTime,
			string TexNumber,
			int ItemCount,
			double TotalQty,
			double TotalAmount,
			List<(
				string name,
				string c1,
				double quantity, double price
				)
			> items
			)
		{
			this.OrderTime = OrderTime;
			this.TexNumber = TexNumber;
			this.ItemCount = ItemCount;
			this.TotalQty = TotalQty;
			this.TotalAmount = TotalAmount;
			this.items = items;
		}

		public byte[] PreView()
		{
			return DrawReceipt();
		}

		public void PrintToWindowsPrinter()
		{
			using (System.Drawing.Printing.PrintDocument pd =
				new System.Drawing.Printing.PrintDocument())
			{
				pd.PrinterSettings.PrinterName = PrinterName;
				// The receipt rows printed on earlier pages.
				int printedY = 0;
				pd.PrintPage += (sender, e) =>
				{
					// The receipt is drawn again for every printed page. It is drawn 1:1 in printer
					// pixels, and each page takes the next rows that fit its printable height.
					byte[] bytes = DrawReceipt();

					using var ms = new MemoryStream(bytes);
					using var img = System.Drawing.Image.FromStream(ms);

					e.Graphics.InterpolationMode =
						System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					e.Graphics.PixelOffsetMode =
						System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					e.Graphics.SmoothingMode =
						System.Drawing.Drawing2D.SmoothingMode.HighQuality;

					e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
					// PrintableArea is in hundredths of an inch, so multiplying by DpiY/100 gives
					// device rows: 11 inches (1100) at 203 dpi gives 2233 rows. The last page
					// takes only the rows left.
					int rows = Math.Min((int)(e.PageSettings.PrintableArea.Height * e.Graphics.DpiY / 100), img.Height - printedY);

					e.Graphics.DrawImage(img,
						new System.Drawing.RectangleF(0, 0, img.Width, rows),
						new System.Drawing.RectangleF(0, printedY, img.Width, rows),
						System.Drawing.GraphicsUnit.Pixel);

					printedY += rows;
					// printedY is captured by the handler, so each PrintPage call continues where
					// the previous page stopped; it starts at 0 for every PrintToWindowsPrinter
					// call.
					e.HasMorePages = printedY < img.Height;
				};

				pd.Print();
			}
		}

		protected byte[] DrawReceipt()
		{
			// A display scale of 1 keeps one canvas unit equal to one output pixel, which the
			// printer code relies on.
			using var context = new SkiaBitmapExportContext(
				ThermalPrinterWidthPx,
				MaxCanvasHeightPx,
				1, 72,
				true, true);
			var drawY = 0.0f;
			var pageDrawer = PageDrawer.Create(context.Canvas,
				new RectF(0, 0, ThermalPrinterWidthPx, MaxCanvasHeightPx),
				Colors.White);


			// Each header line starts 5 pixels below the previous one; the result is the running
			// bottom of the content.
			drawY = pageDrawer.DrawStringPageCenter(PosTitle,0, WelcomeFontSize, true);
			drawY = pageDrawer.DrawStringPageCenter(PosName, drawY+5, WelcomeFontSize, true);
			drawY= pageDrawer.DrawStringPageCenter(PosPhone, drawY+5, DefaultFontSize);
			drawY = pageDrawer.DrawStringPageCenter(PosAddress, drawY+5, DefaultFontSize);
			drawY = pageDrawer.DrawStringPageCenter(TexNumber, drawY+5, TexNumberFontSize);
			drawY = pageDrawer.DrawStringPageCenter($"{OrderTime:yyyy-MM-dd HH:mm}",drawY+5, OrderTimeFontSize);
		

			drawY += 10;
			// Separators run from x 10 to 566, leaving 10-pixel margins on the 576-pixel width.
			pageDrawer.DrawLine(10, drawY, 566, drawY);
			drawY += 10;
			//--------------------
			foreach(var o in items) { 
				drawY = pageDrawer.DrawString(o.name, 10, drawY, DetailFontSize, true);
				if (o.c1!= null && o.c1 != "")
				{
					// The returned Y is ignored, so this text shares a row with the amount line
					// below: left-aligned note, right-aligned amount.
					pageDrawer.DrawString(o.c1 , 15, drawY, DefaultFontSize);
				}
				// Right-aligned at x 566, e.g. quantity 2 at price 50 prints "2 x $50 = $100".
				drawY = pageDrawer.DrawString($"{o.quantity} x ${o.price:N0} = ${o.quantity * o.price:N0}", 566, drawY, DefaultFontSize, false, 0, 0, HorizontalAlignment.Right);
			}
			//---------------------
			drawY += 10;
			pageDrawer.DrawLine(10, drawY, 566, drawY);
			drawY += 5;
			drawY = pageDrawer.DrawString($"總計{ItemCount}項, 總數量: {TotalQty}, 總金額: ${TotalAmount:N0}", 566, drawY, TotalFontSize, true, 0, 0, HorizontalAlignment.Right);
			//---------------------
			drawY += 20;

			// The final Y, including 20 pixels of bottom padding, becomes the crop height.
			return CropAndExportPng(context, ThermalPrinterWidthPx, (int)drawY);
		}
		//----------------------------
		private static byte[] CropAndExportPng(
			SkiaBitmapExportContext context,
			int width,
			int targetHeight)
		{
			using SKImage fullImage = context.SKImage;

			// The crop keeps the top targetHeight rows of the full-height canvas, and all of it when
			// the content runs past its bottom.
			var cropRect = new SKRectI(0, 0, width, Math.Min(targetHeight, fullImage.Height));

			using SKImage cropped = fullImage.Subset(cropRect);

			using SKData encoded = cropped.Encode(SKEncodedImageFormat.Png, 100);

			// These PNG bytes feed both PreView and the print handler.
			return encoded.ToArray();
		}
		//-----------------------------------
	}
}
