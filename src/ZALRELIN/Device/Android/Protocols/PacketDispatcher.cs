/*
 * Routes incoming XML elements to registered callbacks keyed by XPath expressions. Dispatch works
 * on a thread-pool thread and calls every handler whose expression selects a node in the element's
 * owner document. Each access to the handler table from the add, remove and dispatch paths locks
 * the dictionary itself.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

namespace ZALRELIN.Device.Android.Protocols
{
	public class PacketDispatcher
	{
        private Dictionary<string, ReceivePacketHandler> m_dictPacketHandler;
	
		public PacketDispatcher()
		{
            m_dictPacketHandler = new Dictionary<string,ReceivePacketHandler>();
		}

        /// <summary>
        /// Registering a key that already exists replaces its handler instead of throwing.
        /// </summary>
        public void AddHandler(string key, ReceivePacketHandler handler)
        {
            lock (m_dictPacketHandler)
            {
                if (m_dictPacketHandler.ContainsKey(key))
                {
                    m_dictPacketHandler.Remove(key);
                }

                m_dictPacketHandler.Add(key, handler);
            }
        }

        public bool RemoveHandler(string key)
        {
            lock (m_dictPacketHandler)
            {
                return m_dictPacketHandler.Remove(key);
            }
        }

        public void Dispatch(XmlElement Node)
        {
            ThreadPool.QueueUserWorkItem(state =>
                {
                    XmlElement node = (XmlElement)state;

                    List<ReceivePacketHandler> listHandlers = new List<ReceivePacketHandler>();
                    // Matches are collected under the lock and called after it is released, so the
                    // table can change while handlers run without affecting this call. The XPath
                    // is evaluated over the whole owner document, not only over the dispatched
                    // element.
                    lock (m_dictPacketHandler)
                    {
                        XmlDocument doc = node.OwnerDocument;
                        foreach (KeyValuePair<string, ReceivePacketHandler> handler in m_dictPacketHandler)
                        {
                            if (doc.SelectSingleNode(handler.Key) != null)
                            {
                                listHandlers.Add(handler.Value);
                            }
                        }
                    }
                    foreach (ReceivePacketHandler handler in listHandlers)
                        try
                        {
                            // A throwing handler has its message traced, and the remaining
                            // handlers still run.
                            handler(this, node);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                        }
                }
                , Node);
        }

        public bool ContainsHandler(string key)
        {
            return m_dictPacketHandler.ContainsKey(key);
        }
	}
}
