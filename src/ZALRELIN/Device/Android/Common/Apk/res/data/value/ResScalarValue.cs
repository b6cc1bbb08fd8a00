namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// 标量资源值: a Res_value shown as text (integers in decimal)
    /// </summary>
    public class ResScalarValue
    {
        private readonly string mEncoded;

        public ResScalarValue(string encoded)
        {
            mEncoded = encoded;
        }

        /// <summary>
        /// The value as the text of an XML attribute.
        /// </summary>
        public virtual string encodeAsResXmlAttr()
        {
            return mEncoded;
        }

        public override string ToString()
        {
            return encodeAsResXmlAttr();
        }
    }
}
