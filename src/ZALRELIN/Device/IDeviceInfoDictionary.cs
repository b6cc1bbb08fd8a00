/*
 * Declares a read-only, string-keyed view of device properties with object values. It offers an
 * indexer, key and value collections and lookups, but no way to add or remove entries.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IDeviceInfoDictionary : System.Collections.ICollection
    {
        System.Collections.ICollection Keys { get; }
        System.Collections.ICollection Values { get; }
        object this[string key] { get; }
        bool Contains(object key);
       
        System.Collections.IDictionaryEnumerator GetEnumerator();
        bool ContainsKey(string key);
        bool ContainsValue(object value);
        bool TryGetValue(string key, out object value);
    }
}
