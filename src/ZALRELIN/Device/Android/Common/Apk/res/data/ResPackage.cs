using System.Collections.Generic;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// 资源包: one ResTable_package chunk, its types and its resources by id
    /// </summary>
    public class ResPackage
    {
        private readonly Dictionary<string, ResType> mTypes = new Dictionary<string, ResType>();
        private readonly Dictionary<int, ResResSpec> mSpecs = new Dictionary<int, ResResSpec>();
        private readonly ResValueFactory mValueFactory;

        public ResPackage(ResTable resTable, int id, string name)
        {
            Id = id;
            Name = name;
            mValueFactory = new ResValueFactory(this);
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The type of that name (string, drawable, mipmap...), or null when the package has none.
        /// </summary>
        public ResType getType(string typeName)
        {
            ResType type;
            mTypes.TryGetValue(typeName, out type);
            return type;
        }

        public ResValueFactory getValueFactory()
        {
            return mValueFactory;
        }

        /// <summary>
        /// The resource of that id (0xPPTTEEEE), or null when this package does not define it.
        /// </summary>
        internal ResResSpec getResSpec(int resId)
        {
            ResResSpec spec;
            mSpecs.TryGetValue(resId, out spec);
            return spec;
        }

        /// <summary>
        /// Adds the value one type chunk (one configuration) gives to one entry.
        /// </summary>
        internal void addResource(string typeName, int entryId, string entryName, ResConfigFlags flags, ResScalarValue value)
        {
            ResType type = getType(typeName);
            if (type == null)
            {
                type = new ResType(typeName);
                mTypes.Add(typeName, type);
            }
            int resId = (Id << 24) | (entryId & 0x00ffffff);
            ResResSpec spec = getResSpec(resId);
            if (spec == null)
            {
                spec = new ResResSpec(typeName, entryName);
                mSpecs.Add(resId, spec);
                type.addResSpec(spec);
            }
            spec.addResource(new ResResource(flags, value));
        }
    }
}
