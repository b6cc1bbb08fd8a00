using A;

namespace ZALRELIN.Device
{
  /// <summary>
  /// Space figures (total, available, used) for one StorageMedium, together with its root path.
  /// </summary>
  public interface IStorageSpaceInfo
  {
    long Total { get; }

    long Available { get; }

    long Used { get; }

    StorageMedium StoreMedium { get; }

    string RootPath { get; }
  }
}
