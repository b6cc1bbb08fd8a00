/*
 * Maps objects to XML by reflection. SerializeToNewChild creates the element and Write walks the
 * member list, with WriteElement recursing into nested objects. Deserialize creates the object and
 * ReadMember fills one member at a time, with ReadElement recursing back into Deserialize. The
 * member list of each type is built by BuildMembers and BuildMember and kept in the static members
 * cache, which GetMembers fills under a lock. Simple values become text through ToText and come
 * back through FromText. Reading never fails as a whole: a member or array item that cannot be
 * read is skipped and keeps whatever value the new object already had.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Writes an object into an XML element and reads it back, following the XmlSerializer
    /// attributes on its public fields and read/write properties (base class members first, fields
    /// before properties): a plain member is a child element of its name, [XmlAttribute] an
    /// attribute, [XmlText] the element's text, [XmlElement] on an array repeats the element,
    /// other arrays are a wrapper ([XmlArray]) with item elements ([XmlArrayItem]). Null members and
    /// members equal to their [DefaultValue] are left out; enums go by member name. No namespaces,
    /// and no default constructor is needed to read.
    /// </summary>
    public class SimpleXmlSerializer
    {
        /// <summary>
        /// Chosen once per member by BuildMember, with the precedence attribute, text, array,
        /// element; the Name of a Text member is never used.
        /// </summary>
        private enum MemberKind { Attribute, Text, Element, FlatArray, WrappedArray }

        private class Member
        {
            public MemberInfo Info;
            public Type Type;
            public Type ItemType;
            public MemberKind Kind;
            public string Name;
            public string ItemName;
            public bool HasDefault;
            public object DefaultValue;
            /// <summary>
            /// Set from an [XmlKey] whose Key is true; the change form writes such a member even
            /// when it is unchanged.
            /// </summary>
            public bool IsKey;

            public object GetValue(object obj)
            {
                FieldInfo f = Info as FieldInfo;
                return f != null ? f.GetValue(obj) : ((PropertyInfo)Info).GetValue(obj, null);
            }

            public void SetValue(object obj, object value)
            {
                FieldInfo f = Info as FieldInfo;
                if (f != null)
                    f.SetValue(obj, value);
                else
                    ((PropertyInfo)Info).SetValue(obj, value, null);
            }
        }

        /// <summary>
        /// Shared by all instances and never cleared; each type's list is built once and afterwards
        /// only read.
        /// </summary>
        private static readonly Dictionary<Type, List<Member>> members = new Dictionary<Type, List<Member>>();

        /// <summary>
        /// Appends a child named by the object's XmlRoot (or its type name) and writes the object
        /// into it.
        /// </summary>
        public XmlElement SerializeToNewChild(XmlElement parent, object obj)
        {
            // obj's runtime type decides both the element name and the members written, so a
            // derived object gets its own root name.
            XmlElement child = parent.OwnerDocument.CreateElement(RootName(obj.GetType()));
            parent.AppendChild(child);
            Write(child, obj, null, false);
            return child;
        }

        /// <summary>
        /// The change form: writes only the members of newObj that differ from oldObj, and the
        /// [XmlKey] members always, so the reader knows which record the change is for. Objects
        /// other than strings and values compare by reference.
        /// </summary>
        public XmlElement SerializeToNewChild(XmlElement parent, Type type, object newObj, object oldObj)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(RootName(type));
            parent.AppendChild(child);
            // The element name comes from type, but the members come from newObj's runtime type,
            // so oldObj must be of that type or one declaring the same members, or reading them
            // from it throws. With oldObj null every non-null, non-default member is written.
            Write(child, newObj, oldObj, oldObj != null);
            return child;
        }

        /// <summary>
        /// Reads an element into a new object of the given type. A member whose text does not
        /// convert keeps its default.
        /// </summary>
        public object Deserialize(XmlElement element, Type type)
        {
            // Members absent from the XML keep what Create gave them: the parameterless
            // constructor's values, or zero and null when the type has none.
            object obj = Create(type);
            foreach (Member m in GetMembers(type))
            {
                try
                {
                    ReadMember(element, obj, m);
                }
                catch (Exception)
                {
                }
            }
            return obj;
        }

        private void Write(XmlElement element, object obj, object old, bool diff)
        {
            XmlDocument doc = element.OwnerDocument;
            foreach (Member m in GetMembers(obj.GetType()))
            {
                object value = m.GetValue(obj);
                // Static Equals compares strings and boxed values by value and other objects by
                // reference, so a nested object that is a new instance counts as changed even when
                // its contents are equal.
                if (diff && !m.IsKey && Equals(value, m.GetValue(old)))
                    continue;
                // This runs after the change check, so even a key member is left out when it is
                // null or equals its default; a member changed to null or to its default writes
                // nothing either.
                if (value == null || (m.HasDefault && Equals(value, m.DefaultValue)))
                    continue;

                switch (m.Kind)
                {
                    case MemberKind.Attribute:
                        element.SetAttribute(m.Name, ToText(value));
                        break;
                    case MemberKind.Text:
                        // The text node goes in at this member's place in the order, between the
                        // child elements written before and after it.
                        element.AppendChild(doc.CreateTextNode(ToText(value)));
                        break;
                    case MemberKind.Element:
                        WriteElement(element, m.Name, value);
                        break;
                    case MemberKind.FlatArray:
                        // Null items are dropped, so an array of three with a null in the middle
                        // reads back as two items.
                        foreach (object item in (IEnumerable)value)
                            if (item != null)
                                WriteElement(element, m.Name, item);
                        break;
                    case MemberKind.WrappedArray:
                        // The wrapper is written even for an empty array, so an empty wrapped
                        // array reads back as empty. An empty flat array writes nothing, and the
                        // member reads back as the new object holds it.
                        XmlElement wrapper = doc.CreateElement(m.Name);
                        element.AppendChild(wrapper);
                        foreach (object item in (IEnumerable)value)
                            if (item != null)
                                WriteElement(wrapper, m.ItemName, item);
                        break;
                }
            }
        }

        private void WriteElement(XmlElement parent, string name, object value)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            // The item's runtime type is tested, so an object-typed member holding an int becomes
            // text. A nested object is written in full, never in the change form.
            if (IsSimple(value.GetType()))
                child.InnerText = ToText(value);
            else
                Write(child, value, null, false);
        }

        private void ReadMember(XmlElement element, object obj, Member m)
        {
            switch (m.Kind)
            {
                case MemberKind.Attribute:
                    XmlAttribute attr = element.GetAttributeNode(m.Name);
                    if (attr != null)
                        m.SetValue(obj, FromText(attr.Value, m.Type));
                    break;
                case MemberKind.Text:
                    StringBuilder text = new StringBuilder();
                    bool found = false;
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        // Text, CDATA and whitespace nodes all join the value in document order,
                        // and comments are skipped. With none found, the member keeps its value.
                        if (node is XmlCharacterData && !(node is XmlComment))
                        {
                            text.Append(node.Value);
                            found = true;
                        }
                    }
                    if (found)
                        m.SetValue(obj, FromText(text.ToString(), m.Type));
                    break;
                case MemberKind.Element:
                    XmlElement child = FindChild(element, m.Name);
                    // Only the first direct child of that name is read; later ones with the same
                    // name are ignored.
                    if (child != null)
                        m.SetValue(obj, ReadElement(child, m.Type));
                    break;
                case MemberKind.FlatArray:
                    List<XmlElement> items = Children(element, m.Name);
                    if (items.Count > 0)
                        m.SetValue(obj, ReadArray(items, m.ItemType));
                    break;
                case MemberKind.WrappedArray:
                    XmlElement wrapper = FindChild(element, m.Name);
                    if (wrapper != null)
                        m.SetValue(obj, ReadArray(Children(wrapper, m.ItemName), m.ItemType));
                    break;
            }
        }

        private object ReadElement(XmlElement element, Type type)
        {
            if (IsSimple(type))
                return FromText(element.InnerText, type);
            return Deserialize(element, type);
        }

        private Array ReadArray(List<XmlElement> items, Type itemType)
        {
            // The array length is the count of item elements. An item that fails to read leaves
            // its slot null or zero instead of shortening the array.
            Array array = Array.CreateInstance(itemType, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                try
                {
                    array.SetValue(ReadElement(items[i], itemType), i);
                }
                catch (Exception)
                {
                }
            }
            return array;
        }

        private static XmlElement FindChild(XmlElement element, string name)
        {
            foreach (XmlNode node in element.ChildNodes)
                if (node is XmlElement && node.Name == name)
                    return (XmlElement)node;
            return null;
        }

        private static List<XmlElement> Children(XmlElement element, string name)
        {
            List<XmlElement> list = new List<XmlElement>();
            foreach (XmlNode node in element.ChildNodes)
                if (node is XmlElement && node.Name == name)
                    list.Add((XmlElement)node);
            return list;
        }

        private static object Create(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            // A non-public parameterless constructor is accepted too. Without one,
            // GetUninitializedObject makes the object without running any constructor or field
            // initializer.
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
                return ctor.Invoke(null);
            return FormatterServices.GetUninitializedObject(type);
        }

        private static string RootName(Type type)
        {
            // The attribute is looked up with inheritance, so a derived type without its own
            // XmlRoot takes its base's name. An XmlRoot with no ElementName falls back to the type
            // name.
            object[] roots = type.GetCustomAttributes(typeof(XmlRootAttribute), true);
            if (roots.Length > 0 && !string.IsNullOrEmpty(((XmlRootAttribute)roots[0]).ElementName))
                return ((XmlRootAttribute)roots[0]).ElementName;
            return type.Name;
        }

        private static bool IsSimple(Type type)
        {
            // Nullable<T> counts as its T. byte[] is simple, so it travels as one base64 text
            // rather than as item elements.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                || type == typeof(decimal) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static string ToText(object value)
        {
            if (value is string)
                return (string)value;
            // Enum.ToString joins flag names with ", ", and this turns them into space-separated
            // names. Example: MediaFlags New|ReadOnly gives "New ReadOnly".
            if (value is Enum)
                return value.ToString().Replace(", ", " ");
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is double)
                return XmlConvert.ToString((double)value);
            if (value is float)
                return XmlConvert.ToString((float)value);
            if (value is byte[])
                return Convert.ToBase64String((byte[])value);
            // Invariant culture keeps decimals and other numbers free of local separators, for
            // example 1.5 and not 1,5.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Strings come back untrimmed; all other types are trimmed first, so indented text
            // still parses.
            if (type == typeof(string))
                return text;
            text = text.Trim();
            // Reverses ToText: "New ReadOnly" becomes "New,ReadOnly" and parses, ignoring case, to
            // New|ReadOnly, value 3.
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace(' ', ','), true);
            // Any text other than "1" or "true" in any case gives false rather than an error, for
            // example "0", "yes" or an empty string.
            if (type == typeof(bool))
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(DateTime))
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(Guid))
                return new Guid(text);
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            // The remaining numeric types and char go through ChangeType. A value out of range,
            // such as "300" for a byte, throws, and Deserialize or ReadArray then skips it.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static List<Member> GetMembers(Type type)
        {
            lock (members)
            {
                List<Member> list;
                if (!members.TryGetValue(type, out list))
                {
                    list = BuildMembers(type);
                    members[type] = list;
                }
                return list;
            }
        }

        private static List<Member> BuildMembers(Type type)
        {
            List<Type> chain = new List<Type>();
            // Builds the chain base first and stops before object and ValueType, so base members
            // are listed before derived ones.
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);

            List<Member> list = new List<Member>();
            HashSet<string> names = new HashSet<string>();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
            foreach (Type t in chain)
            {
                List<MemberInfo> declared = new List<MemberInfo>();
                FieldInfo[] fields = t.GetFields(flags);
                // GetFields returns no fixed order; sorting by metadata token gives the same
                // member order, and so the same written element order, on every run.
                Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                foreach (FieldInfo f in fields)
                    if (!f.IsInitOnly)
                        declared.Add(f);
                PropertyInfo[] props = t.GetProperties(flags);
                Array.Sort(props, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                foreach (PropertyInfo p in props)
                    if (p.CanRead && p.CanWrite && p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                        declared.Add(p);

                foreach (MemberInfo info in declared)
                {
                    // The first member of a name wins, so a derived member that hides a base
                    // member of the same name is skipped.
                    if (info.IsDefined(typeof(XmlIgnoreAttribute), true) || !names.Add(info.Name))
                        continue;
                    list.Add(BuildMember(info));
                }
            }
            return list;
        }

        private static Member BuildMember(MemberInfo info)
        {
            Member m = new Member();
            m.Info = info;
            m.Type = info is FieldInfo ? ((FieldInfo)info).FieldType : ((PropertyInfo)info).PropertyType;
            m.Name = info.Name;

            XmlKeyAttribute key = (XmlKeyAttribute)Attribute.GetCustomAttribute(info, typeof(XmlKeyAttribute));
            m.IsKey = key != null && key.Key;

            DefaultValueAttribute def = (DefaultValueAttribute)Attribute.GetCustomAttribute(info, typeof(DefaultValueAttribute));
            if (def != null)
            {
                m.HasDefault = true;
                m.DefaultValue = def.Value;
                Type t = Nullable.GetUnderlyingType(m.Type) ?? m.Type;
                // A DefaultValue often holds an int where the member is an enum or a wider number,
                // and converting it lets the Equals in Write match. Example: [DefaultValue(0)] on
                // a long member becomes 0L, since a boxed 0 and a boxed 0L are not equal.
                if (def.Value != null && def.Value.GetType() != t)
                {
                    if (t.IsEnum)
                        m.DefaultValue = Enum.ToObject(t, def.Value);
                    else if (def.Value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                        m.DefaultValue = Convert.ChangeType(def.Value, t, CultureInfo.InvariantCulture);
                }
            }

            XmlAttributeAttribute attr = (XmlAttributeAttribute)Attribute.GetCustomAttribute(info, typeof(XmlAttributeAttribute));
            XmlElementAttribute elem = (XmlElementAttribute)Attribute.GetCustomAttribute(info, typeof(XmlElementAttribute));
            XmlArrayAttribute arr = (XmlArrayAttribute)Attribute.GetCustomAttribute(info, typeof(XmlArrayAttribute));
            XmlArrayItemAttribute arrItem = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(info, typeof(XmlArrayItemAttribute));

            // XmlAttribute is checked first and XmlText second, so either one overrides the array
            // and element forms.
            if (attr != null)
            {
                m.Kind = MemberKind.Attribute;
                if (!string.IsNullOrEmpty(attr.AttributeName))
                    m.Name = attr.AttributeName;
            }
            else if (info.IsDefined(typeof(XmlTextAttribute), true))
            {
                m.Kind = MemberKind.Text;
            }
            else if (m.Type.IsArray && m.Type != typeof(byte[]))
            {
                m.ItemType = m.Type.GetElementType();
                if (elem != null)
                {
                    m.Kind = MemberKind.FlatArray;
                    if (!string.IsNullOrEmpty(elem.ElementName))
                        m.Name = elem.ElementName;
                }
                else
                {
                    m.Kind = MemberKind.WrappedArray;
                    if (arr != null && !string.IsNullOrEmpty(arr.ElementName))
                        m.Name = arr.ElementName;
                    // Without XmlArrayItem, items are named after the item type's CLR name, such
                    // as "String" for string[] and "Int32" for int[].
                    m.ItemName = arrItem != null && !string.IsNullOrEmpty(arrItem.ElementName) ? arrItem.ElementName : m.ItemType.Name;
                }
            }
            else
            {
                m.Kind = MemberKind.Element;
                // byte[] and every non-array type end up here; an XmlElement name renames the
                // child element.
                if (elem != null && !string.IsNullOrEmpty(elem.ElementName))
                    m.Name = elem.ElementName;
            }
            return m;
        }
    }
}
