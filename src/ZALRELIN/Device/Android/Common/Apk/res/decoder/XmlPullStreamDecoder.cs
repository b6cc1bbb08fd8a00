/*
 * Reads a binary XML document as a stream of pull events. The constructor copies the input into
 * memory, and each call to next() walks the chunks from the saved offset mPos. Along the way it
 * takes in the string pool, the resource id map and namespace declarations without reporting them,
 * and it stops at the first start tag, end tag or text chunk. The getters describe the event that
 * next() last returned, so attribute data is valid only after START_TAG and is cleared by the
 * following call. getXmlContent drives next() itself to rebuild XML text, and getAttributeValue
 * defers to a ResAttrDecoder once setAttrDecoder has been called.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using ZALRELIN.Device.Android.Common.Apk.util;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// 二进制XML解码: a pull reader of a binary XML file (AndroidManifest.xml): the string pool,
    /// the resource map, namespace, element and text chunks.
    /// </summary>
    public class XmlPullStreamDecoder
    {
        public const int END_DOCUMENT = 1;
        public const int START_TAG = 2;
        public const int END_TAG = 3;
        public const int TEXT = 4;

        private const short RES_STRING_POOL_TYPE = 0x0001;
        private const short RES_XML_TYPE = 0x0003;
        private const short RES_XML_START_NAMESPACE_TYPE = 0x0100;
        private const short RES_XML_START_ELEMENT_TYPE = 0x0102;
        private const short RES_XML_END_ELEMENT_TYPE = 0x0103;
        private const short RES_XML_CDATA_TYPE = 0x0104;
        private const short RES_XML_RESOURCE_MAP_TYPE = 0x0180;
        /// <summary>
        /// XmlWriter requires this namespace for attributes with the xmlns prefix.
        /// </summary>
        private const string XMLNS_URI = "http://www.w3.org/2000/xmlns/";

        private readonly MemoryStream mData = new MemoryStream();
        private readonly ExtDataInput mIn;
        /// <summary>
        /// Stays -1 until the first call to next(), which then starts reading at the end of the
        /// file header.
        /// </summary>
        private long mPos = -1;
        private StringBlock mStrings;
        private int[] mResIds = new int[0];
        /// <summary>namespaces declared so far: prefix, uri</summary>
        private readonly List<Duo<string, string>> mNamespaces = new List<Duo<string, string>>();
        private ResAttrDecoder mAttrDecoder;

        private int mDepth;
        private bool mEndPending;
        private string mName;
        private int mNamespace = -1;
        private string mText;
        /// <summary>attributes of the current start tag: namespace, name, raw value, type, data</summary>
        private int[][] mAttributes = new int[0][];

        public XmlPullStreamDecoder(Stream stream)
        {
            stream.CopyTo(mData);
            mIn = new ExtDataInput(mData);
        }

        public void setAttrDecoder(ResAttrDecoder attrDecoder)
        {
            mAttrDecoder = attrDecoder;
        }

        /// <summary>
        /// Moves to the next start tag, end tag or text, or to the end of the document.
        /// </summary>
        public int next()
        {
            // The first call reads the header size, which is the offset of the first chunk.
            if (mPos < 0)
            {
                mData.Position = 0;
                mIn.skipCheckShort(RES_XML_TYPE);
                mPos = mIn.ReadShort();
            }
            // The depth drop for an end tag waits until the next call, so getDepth still counts
            // the closing element: the root reports 1 at its start and end tags and 0 afterwards.
            if (mEndPending)
            {
                mDepth--;
                mEndPending = false;
            }
            // Cleared on each call so that an end tag or a text event never shows the previous
            // start tag's attributes.
            mAttributes = new int[0][];
            // With fewer than 8 bytes left there is no further chunk header, so the document ends,
            // and repeated calls keep returning END_DOCUMENT.
            while (mPos + 8 <= mData.Length)
            {
                long chunk = mPos;
                mData.Position = chunk;
                short type = mIn.ReadShort();
                int headerSize = mIn.ReadShort() & 0xffff;
                int size = mIn.ReadInt();
                if (size < 8 || headerSize < 8)
                {
                    throw new IOException(string.Format("Invalid chunk at 0x{0:x} (type 0x{1:x4}, size {2}).", chunk, type, size));
                }
                // Advanced before the switch, so returning an event from inside it resumes at the
                // next chunk; chunk types not listed, such as namespace ends, are skipped by this
                // step alone.
                mPos += size;
                mData.Position = chunk + headerSize;
                switch (type)
                {
                    case RES_STRING_POOL_TYPE:
                        // StringBlock.Parse reads the whole chunk, header included, hence the
                        // rewind to the chunk start.
                        mData.Position = chunk;
                        mStrings = StringBlock.Parse(mIn);
                        break;
                    case RES_XML_RESOURCE_MAP_TYPE:
                        // Entry i is the resource id of string i; getAttributeValue looks up
                        // attribute names in it.
                        mResIds = mIn.ReadInts((size - headerSize) / 4);
                        break;
                    case RES_XML_START_NAMESPACE_TYPE:
                        string prefix = getString(mIn.ReadInt());
                        // Declarations are only ever appended, never removed, so getPrefix
                        // searches from the newest one.
                        mNamespaces.Add(new Duo<string, string>(prefix, getString(mIn.ReadInt())));
                        break;
                    case RES_XML_START_ELEMENT_TYPE:
                        // Attribute offsets count from the start of this extension; attributeStart
                        // 20 and attributeSize 20 put attribute 2 at ext + 60.
                        long ext = mData.Position;
                        mNamespace = mIn.ReadInt();
                        mName = getString(mIn.ReadInt());
                        int attributeStart = mIn.ReadShort() & 0xffff;
                        int attributeSize = mIn.ReadShort() & 0xffff;
                        mAttributes = new int[mIn.ReadShort() & 0xffff][];
                        for (int i = 0; i < mAttributes.Length; i++)
                        {
                            // ResXMLTree_attribute: ns, name, rawValue, Res_value (size, res0, dataType, data)
                            mData.Position = ext + attributeStart + i * attributeSize;
                            int[] attr = { mIn.ReadInt(), mIn.ReadInt(), mIn.ReadInt(), 0, 0 };
                            mIn.ReadShort();
                            mIn.ReadByte();
                            // Slot 3 takes the Res_value type and slot 4 its data, after the
                            // value's size and reserved byte are skipped.
                            attr[3] = mIn.ReadByte();
                            attr[4] = mIn.ReadInt();
                            mAttributes[i] = attr;
                        }
                        mDepth++;
                        return START_TAG;
                    case RES_XML_END_ELEMENT_TYPE:
                        mNamespace = mIn.ReadInt();
                        mName = getString(mIn.ReadInt());
                        mEndPending = true;
                        return END_TAG;
                    case RES_XML_CDATA_TYPE:
                        mText = getString(mIn.ReadInt());
                        return TEXT;
                }
            }
            return END_DOCUMENT;
        }

        /// <summary>
        /// Open elements, the current one included: 1 at the root's start and end tags.
        /// </summary>
        public int getDepth()
        {
            return mDepth;
        }

        public string getName()
        {
            return mName;
        }

        public int getAttributeCount()
        {
            return mAttributes.Length;
        }

        public string getAttributeName(int index)
        {
            return getString(mAttributes[index][1]);
        }

        /// <summary>
        /// The prefix with its colon ("android:") of the current tag's attribute of that name, or
        /// an empty string when it has no namespace.
        /// </summary>
        public string getAttributeNamespace(string attrName)
        {
            for (int i = 0; i < mAttributes.Length; i++)
            {
                if (attrName == getAttributeName(i))
                {
                    string prefix = getPrefix(getString(mAttributes[i][0]));
                    // The first attribute with that name wins, and a namespace with no declared
                    // prefix also gives an empty string.
                    return string.IsNullOrEmpty(prefix) ? string.Empty : prefix + ":";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The raw string of the attribute, null when it was compiled to a typed value.
        /// </summary>
        public string getAttributeValueString(int index)
        {
            return getString(mAttributes[index][2]);
        }

        /// <summary>
        /// The attribute's value as text: through the attribute decoder when one is set (references
        /// become @type/name), else the raw string or the number.
        /// </summary>
        public string getAttributeValue(int index)
        {
            int[] attr = mAttributes[index];
            int type = attr[3], data = attr[4];
            string raw = getString(attr[2]);
            // A typed string with no raw string takes its text from the pool index held in data.
            if (raw == null && type == TypedValue.TYPE_STRING)
            {
                raw = getString(data);
            }
            if (mAttrDecoder != null)
            {
                int nameIndex = attr[1];
                // The decoder also receives the resource id of the attribute name from the
                // resource map, or 0 when the name index falls outside it.
                return mAttrDecoder.decode(type, data, raw, nameIndex >= 0 && nameIndex < mResIds.Length ? mResIds[nameIndex] : 0);
            }
            return type == TypedValue.TYPE_STRING ? raw : TypedValue.coerceToString(type, data);
        }

        /// <summary>
        /// The rest of the document as XML text, namespaces declared with their prefixes.
        /// </summary>
        public string getXmlContent()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                // Counts the namespaces already written, so declarations seen since the previous
                // start tag are emitted as xmlns attributes on the next start tag; all earlier
                // ones land on the first element written.
                int declared = 0;
                int type;
                while ((type = next()) != END_DOCUMENT)
                {
                    if (type == START_TAG)
                    {
                        string uri = getString(mNamespace);
                        writer.WriteStartElement(getPrefix(uri), mName, uri);
                        for (; declared < mNamespaces.Count; declared++)
                        {
                            writer.WriteAttributeString("xmlns", mNamespaces[declared].First, XMLNS_URI, mNamespaces[declared].Second);
                        }
                        for (int i = 0; i < mAttributes.Length; i++)
                        {
                            uri = getString(mAttributes[i][0]);
                            // A null value is written as an empty attribute.
                            writer.WriteAttributeString(getPrefix(uri), getAttributeName(i), uri, getAttributeValue(i) ?? string.Empty);
                        }
                    }
                    else if (type == END_TAG)
                    {
                        writer.WriteEndElement();
                    }
                    else if (mText != null)
                    {
                        writer.WriteString(mText);
                    }
                }
            }
            // Read after the using block so that the disposed writer has flushed everything into
            // sb.
            return sb.ToString();
        }

        private string getString(int index)
        {
            // Returns null until a string pool chunk has been read.
            return mStrings == null ? null : mStrings.getString(index);
        }

        private string getPrefix(string uri)
        {
            // Returns null for a null or undeclared uri; when a uri was declared more than once,
            // the newest declaration wins.
            for (int i = mNamespaces.Count - 1; i >= 0 && uri != null; i--)
            {
                if (mNamespaces[i].Second == uri)
                {
                    return mNamespaces[i].First;
                }
            }
            return null;
        }
    }
}
