/*
 * Exposes the device's installed application list and whether installs from outside the market are
 * allowed.
 */
namespace ZALRELIN.Device
{
    public interface IAppManager : IMobileClearAll, IMediaCapacitability
    {
        IAppItemList Applications { get; }
        bool IsAllowUnMarketInstall { get; }
    }
}
