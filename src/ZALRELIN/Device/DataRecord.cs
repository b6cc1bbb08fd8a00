using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 数据记录对象，用于保存数据库中的一行Data。
    /// </summary>
    public class DataRecord : ICloneable
    {
        /// <summary>
        /// 构造
        /// </summary>
        public DataRecord()
        {
        }

        #region ICloneable 成员

        /// <summary>
        /// 克隆。复制本对象到新对象。
        /// </summary>
        public virtual object Clone()
        {
            // This is a shallow copy. Reference-typed members are shared between the clone and
            // this record.
            return this.MemberwiseClone();
        }

        #endregion
    }
}
