/*
 * Parses "iq" reply elements into a typed result or an error, and encodes and decodes the paging
 * information that queries and replies carry in a hex "param" attribute. IQResponsePacket reads
 * the element's type attribute. It then either deserializes the "response" child into the response
 * type given at construction or collects the error code and text. IQResponseEventArgs wraps such a
 * packet, or just a state when no XML arrived, and turns it into an exception, paging flags or
 * sync completion arguments. IQQuery packs page size, count, index and total into param, and
 * IQResponse unpacks the same formats when its param property is set.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;
using System.Xml;
using System.Collections;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// Result of one iq element: Load fills every field once from the internal constructor, and
    /// callers may later overwrite IQType and ErrorText.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("iq")]
    public class IQResponsePacket : Packet
    {
        const string kParamXmlName = "param";
        /// <summary>
        /// Error text that, once the part up to "Exception:" is cut off, turns an error reply back
        /// into a successful one.
        /// </summary>
        const string kNullSetResultExceptionFilter = "set nothing";

        IQResponseType m_IQType;
        IQResponse m_Response;
        /// <summary>
        /// Type handed to SimpleXmlSerializer for the response element; it has to be IQResponse or
        /// a subclass, because the result is cast to IQResponse.
        /// </summary>
        Type m_ResponseType;
        /// <summary>
        /// Filled only from an error element's code attribute, with 0 passed as the fallback; it
        /// stays 0 for every other reply.
        /// </summary>
        int m_ErrorCode;
        string m_ErrorText;

        internal IQResponsePacket(XmlElement Node, Type responseType)
        {
            // Must be stored before Load runs, because Load uses it to deserialize the response.
            this.m_ResponseType = responseType;
            this.Load(Node);
        }

        public IQResponseType IQType
        {
            get { return m_IQType; }
            set { m_IQType = value; }
        }

        public IQResponse Response
        {
            get { return m_Response; }
        }

        public int ErrorCode
        {
            get { return m_ErrorCode; }
        }

        public string ErrorText
        {
            get { return m_ErrorText; }
            set { m_ErrorText = value; }
        }

        public override string NodeName
        {
            get
            {
                return "iq";
            }
        }

        /// <summary>
        /// Runs the base Load first so Id and the base node name are read, then classifies the
        /// reply and fills either the response or the error fields.
        /// </summary>
        protected override void Load(XmlElement Node)
        {
            base.Load(Node);

            // The type attribute is parsed case-insensitively into IQResponseType, so "Response"
            // and "response" both match; a missing, empty or unknown value makes the packet an
            // error.
            string state = Node.GetAttribute("type");

            if (!string.IsNullOrEmpty(state))
            {
                try
                {
                    this.m_IQType = (IQResponseType)Enum.Parse(typeof(IQResponseType), state, true);
                }
                catch (Exception)
                {
                    this.m_IQType = IQResponseType.error;
                }
            }
            else
            {
                this.m_IQType = IQResponseType.error;
            }

            // Only response and error replies read a child; any other parsed type, such as
            // timeout, leaves Response null and the error fields at their defaults.
            switch (this.m_IQType)
            {
                case IQResponseType.response:
                    {
                        // Without a "response" child the packet stays a success with a null
                        // Response, which IQResponseEventArgs treats as a single complete page.
                        XmlElement Child = (XmlElement)XmlUtils.FindChildNode(Node, "response");
                        if (Child != null)
                        {
                            SimpleXmlSerializer serializer = new SimpleXmlSerializer();
                            this.m_Response = (IQResponse)serializer.Deserialize(Child, m_ResponseType);
                        }
                        break;
                    }
                case IQResponseType.error:
                    {
                        XmlElement Child = (XmlElement)XmlUtils.FindChildNode(Node, "error");
                        if (Child != null)
                        {
                            this.m_ErrorCode = XmlUtils.StrToIntDef(XmlUtils.GetXmlNodeAttribute(Child, "code"), 0);
                            this.m_ErrorText = Child.InnerText;

                            // Text before the first "Exception:" marker is dropped, but a marker
                            // at position 0 is left in place because only index > 0 strips it; for
                            // example "Foo.BarException: set nothing" becomes " set nothing".
                            int index = m_ErrorText.IndexOf("Exception:", StringComparison.InvariantCultureIgnoreCase);
                            if (index > 0)
                            {
                                m_ErrorText = m_ErrorText.Substring(index + "Exception:".Length);
                                // Case-insensitive and exact apart from surrounding whitespace,
                                // which is ignored for the match.
                                if (string.Compare(m_ErrorText.Trim(), kNullSetResultExceptionFilter, true) == 0)
                                {
                                    // On a match the packet is reclassified as a success, and the
                                    // error element itself, not a response child, is deserialized
                                    // as the result; ErrorCode and the shortened ErrorText stay
                                    // set.
                                    m_IQType = IQResponseType.response;

                                    SimpleXmlSerializer serializer = new SimpleXmlSerializer();
                                    this.m_Response = (IQResponse)serializer.Deserialize(Child, m_ResponseType);
                                }
                            }
                        }
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Completion data for one iq request, built either from the reply XML or from a bare state
    /// such as timeout or cancelled when there is no reply.
    /// </summary>
    public class IQResponseEventArgs : EventArgs
    {
        IQResponsePacket m_Packet;
        XmlElement m_Xml;
        IQResponseType m_State;
        object m_UserState;
        ICollection m_SyncItems;

        /// <summary>
        /// Used when there is no XML, so no packet is created and ErrorCode and ErrorText read as 0
        /// and empty.
        /// </summary>
        public IQResponseEventArgs(IQResponseType state, object userState)
        {
            this.m_State = state;
            this.m_UserState = userState;
        }

        /// <summary>
        /// Parses the reply with the base IQResponse type and copies the packet's type into State;
        /// a null element is recorded as an error with no packet.
        /// </summary>
        public IQResponseEventArgs(XmlElement packet, object userState)
        {
            this.m_Xml = packet;
            this.m_UserState = userState;
            if (packet != null)
            {
                this.m_Packet = new IQResponsePacket(packet, typeof(IQResponse));
                this.m_State = m_Packet.IQType;
            }
            else
            {
                this.m_State = IQResponseType.error;
            }
        }

        public XmlElement ResponseXml
        {
            get
            {
                return this.m_Xml;
            }
        }

        /// <summary>
        /// Builds a new exception on each read: null for response, IQTimeoutException for timeout,
        /// and the packet's code and text for error. Any other state, including cancelled, and an
        /// error without a packet fall through to ResponseErrorException(0, "error").
        /// </summary>
        public Exception Exception
        {
            get
            {
                switch (m_State)
                {
                    case IQResponseType.response:
                        return null;
                    case IQResponseType.timeout:
                        return new IQTimeoutException();
                    case IQResponseType.error:
                        if (m_Packet != null)
                        {
                            return new ResponseErrorException(this.m_Packet.ErrorCode, this.m_Packet.ErrorText);
                        }
                        else
                        {
                            break;
                        }
                }
                return new ResponseErrorException(0, IQResponseType.error.ToString());
            }
        }

        public int ErrorCode
        {
            get
            {
                if (this.m_Packet != null)
                {
                    return this.m_Packet.ErrorCode;
                }
                return 0;
            }
        }

        public string ErrorText
        {
            get
            {
                if (this.m_Packet != null)
                {
                    return this.m_Packet.ErrorText;
                }
                return string.Empty;
            }
            // Writes go to the packet; with no packet the value is dropped and the getter still
            // returns an empty string.
            set
            {
                if (this.m_Packet != null)
                {
                    this.m_Packet.ErrorText = value;
                }
            }
        }

        public object UserState
        {
            get { return this.m_UserState; }
        }

        /// <summary>
        /// Having no packet or no parsed response counts as both first and last page, so an unpaged
        /// reply looks like one complete page.
        /// </summary>
        public bool IsFirstPage
        {
            get { return (m_Packet == null || m_Packet.Response == null || m_Packet.Response.IsFirstPage); }
        }

        public bool IsLastPage
        {
            get { return (m_Packet == null || m_Packet.Response == null || m_Packet.Response.IsLastPage); }
        }

        public IQResponseType State
        {
            get { return this.m_State; }
            internal set { this.m_State = value; }
        }

        public IQResponsePacket ResponsePacket
        {
            get
            {
                return m_Packet;
            }
        }

        internal ICollection SyncItems
        {
            get { return m_SyncItems; }
            set { m_SyncItems = value; }
        }

        /// <summary>
        /// Reparses the stored XML with T as the response type and replaces the held packet, so
        /// later ErrorCode, ErrorText and page flags come from the new parse while State keeps its
        /// earlier value. It needs the XML constructor with a non-null element, because Load reads
        /// attributes from it.
        /// </summary>
        public T GetResponse<T>() where T : IQResponse
        {
            m_Packet = new IQResponsePacket(m_Xml, typeof(T));
            return (T)m_Packet.Response;
        }

        public SyncCompletedEventArgs ToSyncCompletedEventArgs(object userState)
        {
            return ToSyncCompletedEventArgs(userState, null);
        }

        /// <summary>
        /// Maps State to SyncResult, and a state outside the four cases leaves default(SyncResult).
        /// Error code and text come from the packet, or are 0 and empty when there is none.
        /// </summary>
        public SyncCompletedEventArgs ToSyncCompletedEventArgs(object userState, object syncObject)
        {
            SyncResult result = default(SyncResult);
            switch (State)
            {
                case IQResponseType.response:
                    result = SyncResult.Success;
                    break;
                case IQResponseType.cancelled:
                    result = SyncResult.Cancelled;
                    break;
                case IQResponseType.timeout:
                    result = SyncResult.Timeout;
                    break;
                case IQResponseType.error:
                    result = SyncResult.Failed;
                    break;
            }
            int errorCode = 0;
            string errorText = string.Empty;

            if (this.m_Packet != null)
            {
                errorCode = this.m_Packet.ErrorCode;
                errorText = this.m_Packet.ErrorText;
            }

            return new SyncCompletedEventArgs(userState, syncObject, result, errorCode, errorText, null);
        }

        /// <summary>
        /// Uses the same state mapping and error fallback as ToSyncCompletedEventArgs, and also
        /// passes on the item action.
        /// </summary>
        public SyncItemCompletedEventArgs ToSyncItemCompletedEventArgs(object userState, object syncObject, SyncItemAction action)
        {
            SyncResult result = default(SyncResult);
            switch (State)
            {
                case IQResponseType.response:
                    result = SyncResult.Success;
                    break;
                case IQResponseType.cancelled:
                    result = SyncResult.Cancelled;
                    break;
                case IQResponseType.timeout:
                    result = SyncResult.Timeout;
                    break;
                case IQResponseType.error:
                    result = SyncResult.Failed;
                    break;
            }
            int errorCode = 0;
            string errorText = string.Empty;
            if (this.m_Packet != null)
            {
                errorCode = this.m_Packet.ErrorCode;
                errorText = this.m_Packet.ErrorText;
            }

            return new SyncItemCompletedEventArgs(userState, syncObject, result, errorCode, errorText, action);
        }
    }
    namespace Packets
    {
        /// <summary>
        /// Query element sent with a request: ns is written as an attribute and param carries the
        /// packed paging request.
        /// </summary>
        [Serializable]
        [System.Xml.Serialization.XmlRoot("query")]
        public class IQQuery
        {
            [System.Xml.Serialization.XmlAttribute("ns")]
            public string ns;

            [System.Xml.Serialization.XmlAttribute("param")]
            public string param;

            public IQQuery() { }

            public IQQuery(string ns)
            {
                this.ns = ns;
            }

            /// <summary>
            /// Packs the four numbers into one hex integer when they are small enough: bits 0-7
            /// hold the page size, 8-12 the page count, 13-17 the page index and 18 upward the
            /// total. Example: pageSize 20, pageCount 5, pageIndex 2 and total 100 give 0x1904514,
            /// so param is "1904514".
            /// </summary>
            public IQQuery(string ns, int pageSize, int pageCount, int pageIndex, int total)
            {
                this.ns = ns;

                const int MaxPageCount = 0x1F; //(2^5)-1;
                const int MaxPageSize = 0xFF; //(2^8)-1;
                const int MaxCount = 0x1EE1;

                // Past any limit the values are written as pipe-separated hex instead. Example:
                // pageSize 300 with everything else 0 gives "12c", with pageCount 2 it gives
                // "2|12c", and total 10000, index 1, count 3, size 50 give "2710|1|3|32".
                if ((total > MaxCount) || (pageCount > MaxPageCount) || (pageSize > MaxPageSize))
                {
                    if (total == 0 && pageIndex == 0)
                    {
                        if (pageCount == 0)
                            param = pageSize.ToString("x");
                        else
                            param = string.Format("{0:x}|{1:x}", pageCount, pageSize);
                    }
                    else
                    {
                        param = string.Format("{0:x}|{1:x}|{2:x}|{3:x}",
                            total,
                            pageIndex,
                            pageCount,
                            pageSize);
                    }
                }
                else
                {
                    // Each field is masked to its width, so a negative or oversized value cannot
                    // spill into a neighbouring field.
                    int value = ((total & 0x3FFF) << 18) +
                                ((pageIndex & 0x1F) << 13) +
                                ((pageCount & 0x1F) << 8) +
                                (pageSize & 0xFF);
                    // Written as lowercase hex without leading zeros; a request with all four
                    // values zero gives "0".
                    param = Convert.ToString(value, 16);
                }
            }

            /// <summary>
            /// Size-only query: with pageSize at most 255, param is just its hex, so 20 gives "14".
            /// </summary>
            public IQQuery(string ns, int pageSize)
                : this(ns, pageSize, 0, 0, 0)
            {
            }

            /// <summary>
            /// Hook for subclasses to write extra content; the base query adds nothing.
            /// </summary>
            public virtual void Save(XmlElement node)
            {
                // nothing to do
            }
        }

        [Serializable]
        [System.Xml.Serialization.XmlRoot("response")]
        public class IQResponse
        {
            /// <summary>
            /// Raw text of param, kept so the getter returns exactly what was set.
            /// </summary>
            private string paramstr;

            [System.Xml.Serialization.XmlAttribute("ns")]
            public string ns;

            public IQResponse() { }

            public IQResponse(string ns)
            {
                this.ns = ns;
            }

            [System.Xml.Serialization.XmlAttribute("param")]
            public string param
            {
                get { return paramstr; }
                // Setting param also fills the four paging properties, but changing those
                // properties never rewrites param.
                set
                {
                    paramstr = value;

                    try
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // A '|' anywhere selects the text form, read from the right: the last
                            // field is PageSize, then PageCount, PageIndex and Total. Example:
                            // "2|12c" gives PageSize 300 and PageCount 2. A field that is not hex
                            // is skipped, and fields beyond the fourth from the right are ignored.
                            int i = value.LastIndexOf('|');
                            if (i >= 0)
                            {
                                string[] values = value.Split('|');
                                int count = values.Length;
                                for (i = 0; i < count; i++)
                                {
                                    string s = values[count - 1 - i];
                                    try
                                    {
                                        int j = Convert.ToInt32(s, 16);
                                        switch (i)
                                        {
                                            case 0:
                                                this.PageSize = j;
                                                break;
                                            case 1:
                                                this.PageCount = j;
                                                break;
                                            case 2:
                                                this.PageIndex = j;
                                                break;
                                            case 3:
                                                this.Total = j;
                                                break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                            {
                                // Packed form, the inverse of IQQuery's bit layout: PageCount is
                                // raised to at least 1 and PageIndex is clamped to PageCount - 1.
                                // Example: "14" gives Total 0, PageCount 1, PageIndex 0 and
                                // PageSize 20.
                                int v = Convert.ToInt32(value, 16);
                                this.Total = (v >> 18) & 0x3FFF;
                                this.PageCount = Math.Max(1, (v >> 8) & 0x1F);
                                this.PageIndex = Math.Min((v >> 13) & 0x1F, PageCount - 1);
                                this.PageSize = (v & 0xFF);
                            }
                        }
                    }
                    catch
                    {
                        // A packed value that is not valid hex ends up here and resets PageIndex
                        // and PageCount, which makes IsLastPage true and IsPaging false; PageSize
                        // and Total keep their earlier values.
                        PageIndex = PageCount = 0;
                    }
                }
            }

            [System.Xml.Serialization.XmlIgnore]
            public int PageSize
            {
                get;
                protected set;
            }

            [System.Xml.Serialization.XmlIgnore]
            public int PageIndex
            {
                get;
                protected set;
            }

            [System.Xml.Serialization.XmlIgnore]
            public int PageCount
            {
                get;
                protected set;
            }

            [System.Xml.Serialization.XmlIgnore]
            public int Total
            {
                get;
                protected set;
            }

            [System.Xml.Serialization.XmlIgnore]
            public bool IsFirstPage
            {
                get { return (PageIndex == 0); }
            }

            [System.Xml.Serialization.XmlIgnore]
            public bool IsLastPage
            {
                // PageCount 0 means the reply is not paged, so its only page is also the last one.
                get { return (PageCount == 0) || (PageIndex >= PageCount-1); }
            }

            [System.Xml.Serialization.XmlIgnore]
            public bool IsPaging
            {
                get { return (PageCount > 0); }
            }

            public int ProgressPercentage
            {
                get
                {
                    if (PageCount > 0)
                    {
                        // Share of pages done including the current one, rounded down by integer
                        // division: PageIndex 2 of 5 gives 60, and an unpaged reply gives 100.
                        return ((PageIndex + 1) * 100 / PageCount);
                    }
                    return 100;
                }
            }
        }
    }
}
