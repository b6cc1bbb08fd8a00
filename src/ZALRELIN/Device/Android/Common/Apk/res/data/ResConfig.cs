using System;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// 资源配置
    /// </summary>
    public class ResConfig
    {
        /// <summary>
        /// 资源配置标志
        /// </summary>
        private ResConfigFlags configFlags;

        /// <summary>
        /// 构造ResConfig实例
        /// </summary>
        /// <param name="flags">资源配置标志</param>
        public ResConfig(ResConfigFlags flags)
        {
            configFlags = flags;
        }

        /// <summary>
        /// 获取资源配置标志
        /// </summary>
        /// <returns>返回资源配置标志</returns>
        public ResConfigFlags getFlags()
        {
            return configFlags;
        }

        /// <summary>
		/// 是否为默认资源
		/// </summary>
		/// <returns>表示是否为默认资源</returns>
		public bool isDefault()
        {
            // Default means an empty qualifier string, and ApkDecoder picks defaultAppName and the
            // default icon from it. Null flags throw here.
            return configFlags.getQualifiers().Equals(string.Empty);
        }

        /// <summary>
        /// 转换成字符串
        /// </summary>
        /// <returns>字符串值</returns>
        public override string ToString()
        {
            // ApkDecoder uses this string as the icon dictionary key and compares it with -mdpi,
            // -ldpi, -hdpi and -xhdpi. A change of format stops those matches.
            return configFlags.ToString();
        }
    }
}
