/*
 * Reads little-endian integers, shorts, byte runs and UTF-16 strings from a wrapped stream, adding
 * the bytes it consumes to mCount. Reset swaps in a new stream and zeroes the count, and Close
 * closes the stream, ignoring IOException, then detaches it. The skipCheck methods read a value
 * and throw IOException when it differs from the expected one, which lets parsers assert chunk
 * markers.
 */
using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Device.Android.Common.Apk.util
{
	/// <summary>
	/// Provides methods for performing reading and preprocessing necessary for
    /// AXML and ARSC files from APK
	/// </summary>
	public class ExtDataInput
    {
        private const int INT_SIZE = 4;
		/// <summary>
		/// Bytes consumed from the current stream since the last Reset.
		/// </summary>
		private int mCount;
		private Stream mStream;

		internal ExtDataInput(Stream stream)
		{
			Reset(stream);
		}

		internal void Close()
		{
			if (mStream != null)
			{
				try
				{
					mStream.Close();
				}
				catch (IOException)
				{
				}
				Reset(null);
			}
		}

		public virtual void skipCheckByte(byte expected)
		{
			Byte b = ReadByte();
			if (b != expected)
			{
				throw new IOException(string.Format("Expected: 0x{0:x8}, got: 0x{1:x8}", Convert.ToByte(expected), Convert.ToByte(b)));
			}
		}

		public void skipCheckShort(short expected)
		{
			short b = ReadShort();
			if (b != expected)
			{
				throw new IOException(string.Format("Expected: 0x{0:x8}, got: 0x{1:x8}", Convert.ToInt16(expected), Convert.ToInt16(b)));
			}
		}

		public void skipCheckInt(int expected)
		{
			int b = ReadInt();
			if (b != expected)
			{
				throw new IOException(string.Format("Expected: 0x{0:x8}, got: 0x{1:x8}", Convert.ToInt32(expected), Convert.ToInt32(b)));
			}
		}

		internal byte ReadByte()
		{
			int b = mStream.ReadByte();
			if (b == -1)
			{
				throw new IOException("read 1L is end.");
			}
			return (Byte)b;
		}

        /// <summary>
        /// Reads 2 bytes and interprets them as a single short
        /// </summary>
        /// <param name="value">output variable containing the read short</param>
        /// <returns>true upon successful read</returns>
        internal bool TryReadShort(out short value)
        {
            value = 0;
            int n = 0;
            int n2 = 0;
            // Assembles two bytes low first, so 0x34 0x12 gives 0x1234. At end of stream it
            // returns false with value still 0, though a first byte already read stays counted.
            for (int i = 0; i < 2; i++)
            {
                Int32 n3 = mStream.ReadByte();
                if (n3 == -1)
                {
                    return false;
                }
                mCount++;
                n2 = i << 3;
                n |= n3 << n2;
            }
            value = (short)n;
            return true;
        }

		internal short ReadShort()
		{
			short n;
			bool flag = TryReadShort(out n);
			if (!flag)
			{
				throw new IOException("read 2L is end.");
			}
			return n;
		}

		internal int ReadInt()
		{
			int n = 0;
			int n2 = 0;
			// Reads one byte at a time in little-endian order: bytes 0x01 0x00 0x00 0x00 give 1,
			// and a missing byte throws IOException.
			for (int i = 0; i < 4; i++)
			{
				var buffer = new byte[1];
				int n4 = mStream.Read(buffer, 0, 1);
                int value = buffer[0];
                if (n4 <= 0)
                {
                    throw new IOException("read 4L is end.");
                }
                mCount++;
                n2 = i << 3;
                n |= value << n2;
			}
            return n;
		}

		internal int[] ReadInts(int count)
		{
			int[] array = new int[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = ReadInt();
			}
			return array;
		}

		internal void Reset(Stream stream)
		{
			mStream = stream;
			mCount = 0;
		}

		internal void SkipInt()
		{
            SkipBytes(INT_SIZE);
        }

        /// <summary>
        /// Skip bytes following the input stream reading them
        /// </summary>
        /// <param name="count">amount of bytes to skip</param>
		internal void SkipBytes(int count)
		{
			int n = 0;
			// Counts the bytes really read before checking, so mCount stays correct even when the
			// stream ends early and IOException follows.
			for (int i = 0; i < count; i++)
			{
				Int32 n2 = mStream.ReadByte();
				if (n2 == -1)
                {
                    break;
                }
                n++;
			}
			mCount += n;
			if (count != n)
            {
                throw new IOException();
            }
		}

		public void readFully(byte[] arrayOfByte)
		{
			readFully(arrayOfByte, 0, arrayOfByte.Length);
		}

		public void readFully(byte[] arrayOfByte, int offset, int count)
		{
            if (count < 0)
            {
                throw new IndexOutOfRangeException();
            }

            int total = 0;
            // Stream.Read may return fewer bytes than asked, so this loops until count bytes
            // arrive; a zero return means end of stream and throws.
            while (total < count)
            {
                int num = mStream.Read(arrayOfByte, offset + total, count - total);
                if (num <= 0)
                {
                    throw new IOException();
                }
                total += num;
            }
			mCount += total;
		}

		public string readNulEndedString(int length, bool _fixed)
		{
			var stringBuilder = new StringBuilder(16);
			// Reads up to length UTF-16 code units and stops at a zero unit. With _fixed, the rest
			// of the field is skipped so that exactly length units are consumed: length 4 holding
			// 'a', 'b', 0 reads three units and skips the last 2 bytes.
			while (length-- != 0)
			{
				short n = ReadShort();
				if (n == 0)
                {
                    break;
                }
                stringBuilder.Append((Char)n);
			}
			if (_fixed)
			{
				SkipBytes(length * 2);
			}
			return stringBuilder.ToString();
		}
	}
}
