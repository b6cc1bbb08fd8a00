/*
 * Holds a person's first, middle and last name and builds a display string from them.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Android
{
    public struct ContactName
    {
        string _first;
        string _middle;
        string _last;
        const int SM_DBCSENABLED = 42;
        const string NativeLibrary = "@executable_path/../MonoBundle/iMobileDevice.dylib";
        /// <summary>
        /// 获取一组名称信息
        /// </summary>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        public ContactName(string firstName, string lastName)
            : this(firstName, string.Empty, lastName)
        {
        }

        /// <summary>
        /// Null parts become empty strings here; the property setters store values unchanged, so
        /// null can reach them afterwards.
        /// </summary>
        public ContactName(string firstName, string middleName, string lastName)
        {
            _first = (null == firstName ? string.Empty : firstName);
            _middle = (null == middleName ? string.Empty : middleName);
            _last = (null == lastName ? string.Empty : lastName);
        }

        #region 属性
        /// <summary>
        /// 名
        /// </summary>
        public string First
        {
            get { return _first; }
            set { _first = value; }
        }

        public string Middle
        {
            get { return _middle; }
            set { _middle = value; }
        }
        /// <summary>
        /// 姓
        /// </summary>
        public string Last
        {
            get { return _last; }
            set { _last = value; }
        }

        /// <summary>
        /// With a middle name the result is First Middle Last. Otherwise a non-zero native metric
        /// gives Last First, and zero gives First Last. Trim removes the separator when a part is
        /// empty, so First "Ann" with Last empty yields "Ann".
        /// </summary>
        public string Full
        {
            get
            {
                if (!string.IsNullOrEmpty(Middle))
                {
                    return string.Format("{0} {1} {2}", First, Middle, Last).Trim();
                }
                else
                {
                    if (GetSystemMetrics(SM_DBCSENABLED) != 0)
                    {
                        return string.Format("{0} {1}", Last, First).Trim();
                    }
                    else
                    {
                        return string.Format("{0} {1}", First, Last).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Calls GetSystemMetrics in the library named by NativeLibrary, and Full depends on it
        /// whenever Middle is empty.
        /// </summary>
        [DllImport(NativeLibrary, EntryPoint = "GetSystemMetrics", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern int GetSystemMetrics(int nIndex);

        #endregion
    }
}
