namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// 字符串资源值: a string from the string pool; ToString gives the string itself
    /// </summary>
    public class ResStringValue : ResScalarValue
    {
        public ResStringValue(string value) : base(value)
        {
        }
    }
}
