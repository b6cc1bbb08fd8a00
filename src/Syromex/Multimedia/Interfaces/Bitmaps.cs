using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia.Interfaces
{
	/// <summary>
	/// A preview picture copied out of a bitmap, so it outlives the bitmap.
	/// </summary>
	public interface IMarshalBitmapData
	{
	}

	public class MarshalBitmapData : IMarshalBitmapData
	{
		private int width;
		private int height;
		private int stride;
		private PixelFormat format;
		private byte[] bits;

		public static MarshalBitmapData FromBitmap(Bitmap bitmap)
		{
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
			try
			{
				MarshalBitmapData result = new MarshalBitmapData();
				result.width = data.Width;
				result.height = data.Height;
				result.stride = data.Stride;
				result.format = data.PixelFormat;
				result.bits = new byte[Math.Abs(data.Stride) * data.Height];
				Marshal.Copy(data.Scan0, result.bits, 0, result.bits.Length);
				return result;
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}
	}

	/// <summary>
	/// A device-independent bitmap of the native engine's preview.
	/// </summary>
	public interface IDibImage
	{
	}

	public static class DibImage
	{
		/// <summary>
		/// Drawing a DIB on a GDI device context needs Windows' GDI, which this host lacks.
		/// </summary>
		public static void Draw(IntPtr hdc, IDibImage image, RECT rect)
		{
			throw new NotSupportedException("DibImage.Draw needs a GDI device context");
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}
