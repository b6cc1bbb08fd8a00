using System.Collections.Generic;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// 资源类型: the entries of one type (string, drawable...) by name
    /// </summary>
    public class ResType
    {
        private readonly Dictionary<string, ResResSpec> mSpecs = new Dictionary<string, ResResSpec>();

        public ResType(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The entry of that name, or null when the type has none.
        /// </summary>
        public ResResSpec getResSpec(string name)
        {
            ResResSpec spec;
            mSpecs.TryGetValue(name, out spec);
            return spec;
        }

        internal void addResSpec(ResResSpec spec)
        {
            // Obfuscated tables may give two entries one key name; the first one is kept.
            if (!mSpecs.ContainsKey(spec.Name))
            {
                mSpecs.Add(spec.Name, spec);
            }
        }
    }
}
