using System;

namespace ZALRELIN.Device
{
  /// <summary>
  /// Readable storage information for memory, card and external card, with a MountedChanged event.
  /// </summary>
  public interface IStorageSpaceInfos : IMobileReadSync
  {
    IStorageSpaceInfo Memory { get; }

    IStorageSpaceInfo Card { get; }

    IStorageSpaceInfo ExternalCard { get; }

    event EventHandler MountedChanged;
  }
}
