/*
 * EnterSafe sets the safe-mode flag, and LeaveSafe clears it once no render is flagged as running.
 * RenderImage draws a DIB image into a 24-bit bitmap through a GDI device context and wraps the
 * pixels as IMarshalBitmapData.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public class ConverterPreview : DisposableObject
	{
		/// <summary>
		/// Volatile so a change made on one thread is seen by other threads without locking.
		/// </summary>
		private volatile bool inSafeMode;

		private bool isRendering;

		public ConverterPreview()
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public void EnterSafe()
		{
			inSafeMode = true;
		}

		public void LeaveSafe()
		{
			// Polls every millisecond and blocks the caller for as long as isRendering stays true.
			while (isRendering)
			{
				Thread.Sleep(1);
			}
			inSafeMode = false;
		}

		public void PrepareFirstImage()
		{
		}

		public IMarshalBitmapData GetImage(int width, int height)
		{
			return null;
		}

		private IMarshalBitmapData RenderImage(IDibImage image, int width, int height)
		{
			MarshalBitmapData result = null;
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				Graphics graphics = null;
				try
				{
					graphics = Graphics.FromImage(bitmap);
					// DibImage.Draw needs a raw device context, which stays held until ReleaseHdc
					// below; the Graphics cannot be used for its own drawing until then.
					IntPtr hdc = graphics.GetHdc();
					RECT rect = new RECT(0, 0, width, height);
					DibImage.Draw(hdc, image, rect);
				}
				catch
				{
				}
				graphics.ReleaseHdc();
				graphics.Dispose();
				// Converts the bitmap after the Graphics is released and before the using block
				// disposes the bitmap.
				result = MarshalBitmapData.FromBitmap(bitmap);
			}
			return result;
		}
	}
}
