/*
 * Keeps the main packages in insertion order. addPackage ignores packages not marked main and adds
 * each package object once, and listMainPackages returns the live list.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// 资源表: the packages decoded from resources.arsc
    /// </summary>
    public class ResTable
    {
        private readonly List<ResPackage> mMainPackages = new List<ResPackage>();

        public void addPackage(ResPackage pkg, bool main)
        {
            if (main && !mMainPackages.Contains(pkg))
            {
                mMainPackages.Add(pkg);
            }
        }

        public List<ResPackage> listMainPackages()
        {
            return mMainPackages;
        }
    }
}
