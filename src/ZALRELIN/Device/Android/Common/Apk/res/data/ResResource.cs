using ZALRELIN.Device.Android.Common.Apk.res.data.value;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// 资源值: the value of an entry in one configuration
    /// </summary>
    public class ResResource
    {
        public ResResource(ResConfigFlags flags, ResScalarValue value)
        {
            Flags = flags;
            Value = value;
        }

        internal ResConfigFlags Flags { get; private set; }

        /// <summary>
        /// Null for a complex (bag) entry, whose values this reader does not decode.
        /// </summary>
        public ResScalarValue Value { get; private set; }

        public ResConfig getConfig()
        {
            return new ResConfig(Flags);
        }
    }
}
