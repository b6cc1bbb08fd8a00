using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;
using ZALRELIN.Device.Android.Common.Apk.util;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// 资源表解码: reads resources.arsc (ResTable header, global string pool, ResTable_package
    /// chunks with their type and key string pools, and the ResTable_type chunks of each package).
    /// </summary>
    public class ARSCDecoder
    {
        private const short RES_STRING_POOL_TYPE = 0x0001;
        private const short RES_TABLE_TYPE = 0x0002;
        private const short RES_TABLE_PACKAGE_TYPE = 0x0200;
        private const short RES_TABLE_TYPE_TYPE = 0x0201;
        private const int NO_ENTRY = -1;

        private readonly MemoryStream mData;
        private readonly ExtDataInput mIn;
        private readonly ResTable mResTable;
        private readonly bool mKeepBroken;
        private StringBlock mTableStrings;

        private ARSCDecoder(MemoryStream data, ResTable resTable, bool keepBroken)
        {
            mData = data;
            mIn = new ExtDataInput(data);
            mResTable = resTable;
            mKeepBroken = keepBroken;
        }

        /// <summary>
        /// Decodes the whole table. With keepBroken a type chunk that does not decode is skipped;
        /// without it the error goes up. findFlagsOffsets is not used by this reader.
        /// </summary>
        public static ARSCData decode(Stream arscStream, bool findFlagsOffsets, bool keepBroken, ResTable resTable)
        {
            MemoryStream data = new MemoryStream();
            arscStream.CopyTo(data);
            return new ARSCData(new ARSCDecoder(data, resTable, keepBroken).readTable());
        }

        /// <summary>
        /// Reads the ResChunk_header at pos and leaves the stream right after it.
        /// </summary>
        private short readChunkHeader(long pos, out int headerSize, out int size)
        {
            mData.Position = pos;
            short type = mIn.ReadShort();
            headerSize = mIn.ReadShort() & 0xffff;
            size = mIn.ReadInt();
            if (size < 8 || headerSize < 8 || pos + size > mData.Length)
            {
                throw new IOException(string.Format("Invalid chunk at 0x{0:x} (type 0x{1:x4}, size {2}).", pos, type, size));
            }
            return type;
        }

        private ResPackage[] readTable()
        {
            int headerSize, size;
            if (readChunkHeader(0, out headerSize, out size) != RES_TABLE_TYPE)
            {
                throw new IOException("Not a resource table.");
            }
            List<ResPackage> packages = new List<ResPackage>();
            for (long pos = headerSize; pos + 8 <= size; )
            {
                int chunkHeaderSize, chunkSize;
                short type = readChunkHeader(pos, out chunkHeaderSize, out chunkSize);
                if (type == RES_STRING_POOL_TYPE)
                {
                    mData.Position = pos;
                    mTableStrings = StringBlock.Parse(mIn);
                }
                else if (type == RES_TABLE_PACKAGE_TYPE)
                {
                    packages.Add(readPackage(pos, chunkHeaderSize, chunkSize));
                }
                pos += chunkSize;
            }
            return packages.ToArray();
        }

        private ResPackage readPackage(long pos, int headerSize, int size)
        {
            int id = mIn.ReadInt();
            string name = mIn.readNulEndedString(128, true);
            int typeStrings = mIn.ReadInt();
            mIn.SkipInt(); // lastPublicType
            int keyStrings = mIn.ReadInt();
            mIn.SkipInt(); // lastPublicKey
            // typeIdOffset, in headers of 288 bytes: type ids count from it + 1
            int typeIdOffset = headerSize >= 288 ? mIn.ReadInt() : 0;

            mData.Position = pos + typeStrings;
            StringBlock typeNames = StringBlock.Parse(mIn);
            mData.Position = pos + keyStrings;
            StringBlock keyNames = StringBlock.Parse(mIn);

            ResPackage pkg = new ResPackage(mResTable, id, name);
            for (long chunk = pos + headerSize; chunk + 8 <= pos + size; )
            {
                int chunkHeaderSize, chunkSize;
                short type = readChunkHeader(chunk, out chunkHeaderSize, out chunkSize);
                if (type == RES_TABLE_TYPE_TYPE)
                {
                    try
                    {
                        readType(pkg, typeNames, keyNames, typeIdOffset, chunk, chunkHeaderSize);
                    }
                    catch (IOException) when (mKeepBroken)
                    {
                    }
                }
                chunk += chunkSize;
            }
            return pkg;
        }

        /// <summary>
        /// One ResTable_type: the entries of one type in one configuration.
        /// </summary>
        private void readType(ResPackage pkg, StringBlock typeNames, StringBlock keyNames, int typeIdOffset, long pos, int headerSize)
        {
            int typeId = mIn.ReadByte();
            int flags = mIn.ReadByte();
            mIn.ReadShort(); // reserved
            int entryCount = mIn.ReadInt();
            int entriesStart = mIn.ReadInt();
            long configPos = mData.Position;
            byte[] config = new byte[mIn.ReadInt()];
            mData.Position = configPos;
            mIn.readFully(config);
            ResConfigFlags configFlags = new ResConfigFlags(config);
            string typeName = typeNames.getString(typeId - 1 - typeIdOffset);

            // The offsets: 32-bit, 16-bit (FLAG_OFFSET16, in units of 4, 0xffff = none) or
            // sparse (FLAG_SPARSE: pairs of entry index and offset in units of 4).
            int[] index = new int[entryCount];
            int[] offset = new int[entryCount];
            mData.Position = pos + headerSize;
            for (int i = 0; i < entryCount; i++)
            {
                index[i] = i;
                if ((flags & 0x01) != 0)
                {
                    index[i] = mIn.ReadShort() & 0xffff;
                    offset[i] = (mIn.ReadShort() & 0xffff) * 4;
                }
                else if ((flags & 0x02) != 0)
                {
                    int off = mIn.ReadShort() & 0xffff;
                    offset[i] = off == 0xffff ? NO_ENTRY : off * 4;
                }
                else
                {
                    offset[i] = mIn.ReadInt();
                }
            }
            for (int i = 0; i < entryCount; i++)
            {
                if (offset[i] != NO_ENTRY)
                {
                    readEntry(pkg, typeName, keyNames, configFlags, (typeId << 16) | index[i], pos + entriesStart + offset[i]);
                }
            }
        }

        /// <summary>
        /// One ResTable_entry. A complex (bag) entry is added without a value.
        /// </summary>
        private void readEntry(ResPackage pkg, string typeName, StringBlock keyNames, ResConfigFlags config, int entryId, long pos)
        {
            mData.Position = pos;
            int size = mIn.ReadShort() & 0xffff;
            int flags = mIn.ReadShort() & 0xffff;
            int key = mIn.ReadInt();
            ResScalarValue value = null;
            if ((flags & 0x0008) != 0)
            {
                // FLAG_COMPACT: the key index sits in the size field, the value type in the
                // high byte of the flags and the value data in the key field.
                value = readValue(pkg, flags >> 8, key);
                key = size;
            }
            else if ((flags & 0x0001) == 0)
            {
                // Res_value: size, res0, dataType, data
                mIn.ReadShort();
                mIn.ReadByte();
                int type = mIn.ReadByte();
                value = readValue(pkg, type, mIn.ReadInt());
            }
            pkg.addResource(typeName, entryId, keyNames.getString(key), config, value);
        }

        private ResScalarValue readValue(ResPackage pkg, int type, int data)
        {
            string raw = type == TypedValue.TYPE_STRING && mTableStrings != null ? mTableStrings.getString(data) : null;
            return pkg.getValueFactory().factory(type, data, raw);
        }

        /// <summary>
        /// 解码结果: the packages of the table
        /// </summary>
        public class ARSCData
        {
            private readonly ResPackage[] mPackages;

            public ARSCData(ResPackage[] packages)
            {
                mPackages = packages;
            }

            public ResPackage[] getPackages()
            {
                return mPackages;
            }
        }
    }
}
