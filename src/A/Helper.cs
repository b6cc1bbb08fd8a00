/*
 * Holds integer label and service codes used by phone-domain code for contact fields such as
 * phone, home, work, date, address and IM entries. Because they are const, the values are copied
 * into each caller at compile time, so changing one means recompiling its users.
 */
namespace A
{
    static class Helper
    {
        //添加手机领域需要常量
        public const int LABEL_MOBILE_PHONE = 1;//对应手机类型：移动电话
        public const int LABEL_HOME = 14;//对应家庭：住宅
        public const int LABEL_WORK = 18;//对应工作：单位

        public const int FIELD_LABEL_IM_USERNAME = 21;//即时对应IM类型：即时账号
        public const int FIELD_LABEL_DATE = 24;//日期对应时间
        public const int FIELD_LABEL_DATE_BIRTHDAY = 38;//日期对应时间：生日
        public const int FIELD_LABEL_DATE_ANNIVERSARY = 39;//日期对应时间：周年纪念
        public const int FIELD_LABEL_ADDRESS_WORK = 47;//地址对应的类型：工作地点
        public const int FIELD_LABEL_IM = 28;//即时对应IM
        public const int FIELD_LABEL_ADDRESS = 22;//地址对应其他
        public const int LABEL_QQ = 10;//对应妻子、老婆：QQ
        public const int SERVICE_QQ = 51;//对应腾讯：腾讯QQ
        public const int SERVICE_SKYPE = 52;//对应Skype Chat：Skype
    }
}
