using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 联系人能力
    /// </summary>
    [Flags]
    public enum ContactCapacitabilities:int
    {
        /// <summary>
        /// 支持分组
        /// </summary>
        Groups = 0x1,
        /// <summary>
        /// 支持自定义标签
        /// </summary>
        CustomLabels = 0x2,
        /// <summary>
        /// 支持多个机构
        /// </summary>
        MultiOrganizations = 0x4,
        /// <summary>
        /// 多个昵称
        /// </summary>
        MultiNickNames = 0x8,
        /// <summary>
        /// 多个备注
        /// </summary>
        MultiNotes = 0x10,
        /// <summary>
        /// 多个日期
        /// </summary>
        MultiDates = 0x20,
        /// <summary>
        /// 支持IM标签
        /// </summary>
        IMLabels = 0x40,
        /// <summary>
        /// IM提供商
        /// </summary>
        IMProviders = 0x80,
        MoultipleEmail = 0x100,
        MoultipleAddress = 0x200,
        MoultiplePhoto = 0x400
    }
}
