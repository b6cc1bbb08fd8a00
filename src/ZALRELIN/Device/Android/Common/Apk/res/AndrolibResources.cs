/*
 * Turns a resources.arsc stream into a ResTable. ARSCDecoder decodes every package in the file,
 * then LoadMainPkg picks the application's package and adds it to the table. GetResTable wraps any
 * failure in an AndrolibException that keeps the original exception as its cause.
 */
using System;
using System.IO;

using ZALRELIN.Device.Android.Common.Apk.err;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.decoder;

namespace ZALRELIN.Device.Android.Common.Apk.res
{
    /// <summary>
    /// 资源表解码支持库
    /// </summary>
    public class AndrolibResources
    {
        /// <summary>
        /// 是否解码不完整文件
        /// </summary>
        public static bool sKeepBroken = false;

        /// <summary>
        /// 构建AndrolibResources实例
        /// </summary>
        public AndrolibResources()
        {
        }

        /// <summary>
        /// 解码出资源表
        /// </summary>
        /// <param name="arscStream">资源表文件流</param>
        /// <returns>资源表</returns>
        public ResTable GetResTable(Stream arscStream)
        {
            ResTable resTable = new ResTable();
            try
            {
                // The returned package is not used here; the table is filled through the
                // addPackage call inside LoadMainPkg.
                ResPackage resPackage = LoadMainPkg(arscStream, resTable);
            }
            catch (Exception ex)
            {
                throw new AndrolibException("Could not load resources.arsc from file: ", ex);
            }
            return resTable;
        }

        /// <summary>
        /// 解码主包资源
        /// </summary>
        /// <param name="arscStream">资源文件流</param>
        /// <param name="resTable">资源表</param>
        /// <returns>资源包</returns>
        public ResPackage LoadMainPkg(Stream arscStream, ResTable resTable)
        {
            ResPackage[] packages = GetPackagesFramework(arscStream, resTable, sKeepBroken);

            ResPackage pkg = null;
            // A single package is taken as is. With two packages, the second is taken only when
            // the first is named "android", so ["android", "com.example"] gives com.example. Any
            // other count, or two packages where the first is not "android", leaves pkg null and
            // leads to the exception below.
            switch (packages.Length)
            {
                case 1:
                    pkg = packages[0];
                    break;
                case 2:
                    if (packages[0].Name.Equals("android"))
                    {
                        pkg = packages[1];
                    }
                    break;
            }

            if (pkg == null)
            {
                throw new AndrolibException("Arsc files with zero or multiple packages");
            }

            resTable.addPackage(pkg, true);
            return pkg;
        }

        /// <summary>
        /// 解码文件
        /// </summary>
        /// <param name="arscStream">资源文件流</param>
        /// <param name="resTable">资源表</param>
        /// <param name="keepBroken">是否解码不完整文件</param>
        /// <returns>资源包数组</returns>
        private ResPackage[] GetPackagesFramework(Stream arscStream, ResTable resTable, bool keepBroken)
        {
            // The static sKeepBroken flag is passed through as keepBroken.
            ARSCDecoder.ARSCData arscData = ARSCDecoder.decode(arscStream, false, keepBroken, resTable);
            return arscData.getPackages();
        }
    }
}
