/*
 * Escapes ampersands before less-than signs, so the inserted entities stay unescaped.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.xml
{
	public sealed class ResXmlEncoders
	{
        public ResXmlEncoders()
        {
        }

        public static string escapeXmlChars(string str)
        {
            return str.Replace("&", "&amp;")
                .Replace("<", "&lt;");
        }
	}
}
