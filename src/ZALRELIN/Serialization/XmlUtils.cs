using System;
using System.Xml;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Small helpers for reading and writing packet elements.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// Compares two names ignoring case; two nulls are the same.
        /// </summary>
        public static bool SameText(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static void SetXmlNodeAttribute(XmlElement node, string name, string value)
        {
            node.SetAttribute(name, value);
        }

        /// <summary>
        /// Returns the attribute's value, or null when the node has no such attribute.
        /// </summary>
        public static string GetXmlNodeAttribute(XmlNode node, string name)
        {
            XmlAttribute attr = node.Attributes == null ? null : node.Attributes[name];
            return attr == null ? null : attr.Value;
        }

        /// <summary>
        /// Returns the first child element with the given name (case ignored), or null.
        /// </summary>
        public static XmlNode FindChildNode(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && SameText(child.Name, name))
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Parses a decimal integer, giving def for null, empty or unparsable text.
        /// </summary>
        public static int StrToIntDef(string text, int def)
        {
            int value;
            if (text != null && int.TryParse(text.Trim(), out value))
                return value;
            return def;
        }
    }
}
