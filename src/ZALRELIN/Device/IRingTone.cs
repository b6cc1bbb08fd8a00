using System;

namespace ZALRELIN.Device
{
  /// <summary>
  /// A ring tone keyed by an int id, with a name, a path, a system flag and RingToneTypes.
  /// </summary>
  public interface IRingTone : IDataItem, IMobileItemSync
  {
    int Id { get; }

    string Name { get; }

    string Path { get; }

    bool IsSystem { get; }

    RingToneTypes Type { get; }
  }
}
