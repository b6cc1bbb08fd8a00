/*
 * Gets or sets the default SMS app and reports whether that is supported.
 */
namespace ZALRELIN.Device.Android
{
    public interface IDefaultSMSAppManager
    {
        string DefaultSmsApp { get; set; }

        bool IsDefaultSmsApp { get; set; }

        bool SupportDefaultSmsApp { get; }
    }
}
