/*
 * Holds a set of public boolean transfer options, each false until a caller sets it.
 */
namespace MobileTrans
{
    public class TransferParam
    {
        /// <summary>
        /// 允许应用导入安装迁移, android only参数
        /// </summary>
        public bool NeedAllowUnMarketAppInstall = false;
        /// <summary>
        /// These are plain fields rather than properties, so a new instance has every option off.
        /// </summary>
        public bool ContactNeedTransfer = false;
        public bool SMSNeedTransfer = false;
        public bool CallLogNeedTransfer = false;
        public bool AppNeedTransfer = false;
        public bool PhotoNeedTransfer = false;
        public bool MusicNeedTransfer = false;
        public bool VideoNeedTransfer = false;
        public bool CleanBeforeTransfer = false;
    }
}
