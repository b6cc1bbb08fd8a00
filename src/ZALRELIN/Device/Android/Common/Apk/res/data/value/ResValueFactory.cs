using ZALRELIN.Device.Android.Common.Apk.util;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// 资源值工厂: makes the value object of a Res_value of one package
    /// </summary>
    public class ResValueFactory
    {
        private readonly ResPackage mPackage;

        public ResValueFactory(ResPackage package)
        {
            mPackage = package;
        }

        /// <summary>
        /// Returns null for the types TypedValue cannot show (null, float, dimension...).
        /// </summary>
        public ResScalarValue factory(int type, int value, string rawValue)
        {
            switch (type)
            {
                case TypedValue.TYPE_REFERENCE:
                    return new ResReferenceValue(mPackage, value);
                case TypedValue.TYPE_STRING:
                    if (rawValue == null) return null;
                    return rawValue.StartsWith("res/") ? new ResFileValue(rawValue) : new ResStringValue(rawValue);
            }
            string text = TypedValue.coerceToString(type, value);
            return text == null ? null : new ResScalarValue(text);
        }
    }
}
