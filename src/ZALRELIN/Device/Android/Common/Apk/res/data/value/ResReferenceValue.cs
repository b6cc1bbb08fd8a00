using ZALRELIN.Device.Android.Common.Apk.util;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// 引用资源值: a resource id, shown as @type/name when the package defines it
    /// </summary>
    public class ResReferenceValue : ResScalarValue
    {
        private readonly ResPackage mPackage;
        private readonly int mResId;

        public ResReferenceValue(ResPackage package, int resId) : base(null)
        {
            mPackage = package;
            mResId = resId;
        }

        public override string encodeAsResXmlAttr()
        {
            // Resolved when shown, as the table is read before the manifest. Ids of other
            // packages (the framework's) stay numeric.
            ResResSpec spec = mPackage.getResSpec(mResId);
            if (spec == null)
            {
                return TypedValue.coerceToString(TypedValue.TYPE_REFERENCE, mResId);
            }
            return "@" + spec.TypeName + "/" + spec.Name;
        }
    }
}
