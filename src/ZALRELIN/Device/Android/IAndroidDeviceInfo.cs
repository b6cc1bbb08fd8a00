/*
 * Read-only Android device details: release code, root access, identifiers, Google account,
 * processor and memory figures.
 */
namespace ZALRELIN.Device.Android
{
    public interface IAndroidDeviceInfo
    {
        AndroidVersionCode AndroidVersionCode { get; }

        bool HasRoot { get; }

        string AndroidId { get; }

        string GoogleAccount { get; }

        string Processor { get; }

        string MemoryCapacity { get; }

        string AvailableMemory { get; }
    }
}
