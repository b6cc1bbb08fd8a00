/*
 * Parses a string pool chunk from an ExtDataInput and serves its strings by index. Parse checks
 * the header, then reads the string offsets, the optional style offsets, the raw string bytes and
 * the style ints in stream order. getString turns an index into an offset in the raw bytes, reads
 * the UTF-8 or UTF-16 length prefix and passes the slice to decodeString; getHTML adds XML
 * escaping on top.
 */
using System;
using System.Text;
using ZALRELIN.Device.Android.Common.Apk.util;
using ZALRELIN.Device.Android.Common.Apk.res.xml;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
	/// <summary> A block of strings, used for a string pool.</summary>
	public class StringBlock
	{
        private int[] mStringOffsets;
        private byte[] mStrings;
        private int[] mStyleOffsets;
        private int[] mStyles;
        private bool mUTF8;

        /// <summary>
        /// Expected first int of the chunk; Parse throws IOException when the stream holds anything
        /// else.
        /// </summary>
        private const int CHUNK_TYPE = 0x001C0001;
        /// <summary>
        /// Bit in the header flags that selects UTF-8 string data; when clear, strings are decoded
        /// as UTF-16 little-endian.
        /// </summary>
        private const int UTF8_FLAG = unchecked(1 << 8);

        private StringBlock()
        {
        }

        internal static StringBlock Parse(ExtDataInput reader)
        {
            // ResChunk_header
            reader.skipCheckInt(CHUNK_TYPE);
            int chunkSize = reader.ReadInt();

            // ResStringPool_header
            int stringCount = reader.ReadInt();
            int styleCount = reader.ReadInt();
            int flags = reader.ReadInt();
            int stringsOffset = reader.ReadInt();
            int stylesOffset = reader.ReadInt();

            // the pool header is 28 bytes; offsets and counts must fit in the chunk
            if (chunkSize < 28 || stringCount < 0 || styleCount < 0
                || ((long)stringCount + styleCount) * 4 > chunkSize - 28)
            {
                throw new System.IO.IOException("Invalid string pool header (size " + chunkSize + ", strings " + stringCount + ", styles " + styleCount + ").");
            }
            // A stylesOffset of zero means the pool has no style data; otherwise styles must start
            // at or after the strings and inside the chunk.
            if (stringsOffset < 0 || stringsOffset > chunkSize
                || (stylesOffset != 0 && (stylesOffset < stringsOffset || stylesOffset > chunkSize)))
            {
                throw new System.IO.IOException("Invalid string pool offsets (strings " + stringsOffset + ", styles " + stylesOffset + ").");
            }

            StringBlock block = new StringBlock();
            block.mUTF8 = (flags & UTF8_FLAG) != 0;

            // read offsets
            block.mStringOffsets = reader.ReadInts(stringCount);
            if (styleCount != 0)
            {
                block.mStyleOffsets = reader.ReadInts(styleCount);
            }

            // read actual strings
            int stringsSize = ((stylesOffset == 0) ? chunkSize : stylesOffset) - stringsOffset;
            if (stringsSize % 4 != 0)
            {
                throw new System.IO.IOException("String data size is not multiple of 4 (" + stringsSize + ").");
            }
            block.mStrings = new byte[stringsSize];
            reader.readFully(block.mStrings);

            if (stylesOffset != 0)
            {
                // read actual styles
                int stylesSize = (chunkSize - stylesOffset);
                if (stylesSize % 4 != 0)
                {
                    throw new System.IO.IOException("Style data size is not multiple of 4 (" + stylesSize + ").");
                }
                block.mStyles = reader.ReadInts(stylesSize / 4);
            }

            return block;
        }

        /// <summary> Returns raw string (without any styling information) at specified index.</summary>
        /// <param name="index">index of string to return
        /// </param>
        /// <returns> raw string
        /// </returns>
        public string getString(int index)
        {
            // Out-of-range indexes and a block without offsets give null instead of throwing.
            if (index < 0 || mStringOffsets == null || index >= mStringOffsets.Length)
            {
                return null;
            }

            int offset = mStringOffsets[index];
            int length;

            if (!mUTF8)
            {
                // UTF-16 strings start with a 16-bit count of code units, so a prefix of 5 means
                // 10 bytes of text.
                length = getShort(mStrings, offset) * 2;
                offset += 2; // skip length
            }
            else
            {
                // skip the character count, then read the byte length
                offset += getUtf8(mStrings, offset)[1];
                // UTF-8 strings carry two prefixes: a character count, skipped above, and the byte
                // length read here, which is what decodeString needs.
                int[] val = getUtf8(mStrings, offset);
                offset += val[1];
                length = val[0];
            }

            return decodeString(offset, length);
        }

        public string getHTML(int index)
        {
            string raw = getString(index);
            if (raw == null)
            {
                return raw;
            }
            raw = ResXmlEncoders.escapeXmlChars(raw);

            return raw;
        }

        /// <summary>
        /// Copies the slice and decodes it with the pool's encoding; any exception, such as a slice
        /// past the end of mStrings, yields null.
        /// </summary>
        private string decodeString(int offset, int length)
        {
            try
            {
                byte[] b = new byte[length];
                Array.Copy(mStrings, offset, b, 0, length);
                var encoding = mUTF8 ? Encoding.UTF8 : Encoding.Unicode;
                return encoding.GetString(b);
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static int getShort(byte[] array, int offset)
        {
            return ((array[offset + 1] & 0xff) << 8 | array[offset + 0] & 0xff);
        }

        /// <summary>
        /// Reads a one- or two-byte length and returns {value, bytes consumed}. A set high bit
        /// marks the two-byte form: bytes 0x81 0x2C give (0x01 &lt;&lt; 8) | 0x2C = 300 with 2
        /// consumed, while 0x05 gives 5 with 1 consumed.
        /// </summary>
        private static int[] getUtf8(byte[] array, int offset)
        {
            int val = array[offset];
            bool isTwoByte = (val & (1 << 7)) != 0;

            val &= ~(1 << 7);
            if (isTwoByte == false)
            {
                return new int[] { val, 1 };
            }
            else
            {
                return new int[] { (val << 8) | (array[offset + 1] & 0xff), 2 };
            }
        }
    }
}
