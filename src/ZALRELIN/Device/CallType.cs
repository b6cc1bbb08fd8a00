namespace ZALRELIN.Device
{
    /// <summary>
    /// 通话类型
    /// </summary>
    public enum CallType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,

        /// <summary>
        /// 拨出电话并已接通（被接听）
        /// </summary>
        OutAccept,

        /// <summary>
        /// 拨出电话并未接通（未被接听）
        /// </summary>
        OutMissed,

        /// <summary>
        /// 来电并接听
        /// </summary>
        InAccept,

        /// <summary>
        /// 来电并未接听（未被接听）
        /// </summary>
        InMissed
    }
}
