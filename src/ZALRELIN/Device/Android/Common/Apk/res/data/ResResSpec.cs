/*
 * Holds one resource entry's values keyed by their ResConfigFlags; ResPackage.addResource adds one
 * for each type chunk that defines the entry.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// 资源项: one entry (type/name) and its value in each configuration
    /// </summary>
    public class ResResSpec
    {
        private readonly Dictionary<ResConfigFlags, ResResource> mResources = new Dictionary<ResConfigFlags, ResResource>();

        public ResResSpec(string typeName, string name)
        {
            TypeName = typeName;
            Name = name;
        }

        public string TypeName { get; private set; }

        public string Name { get; private set; }

        public Dictionary<ResConfigFlags, ResResource>.ValueCollection listResources()
        {
            return mResources.Values;
        }

        internal void addResource(ResResource res)
        {
            // A later value replaces an earlier one only for the same flags object, because
            // ResConfigFlags defines no equality of its own and keys compare by reference.
            mResources[res.Flags] = res;
        }
    }
}
