using System.Drawing;

namespace ZALRELIN.Device
{
  /// <summary>
  /// Playable media that also reports a Resolution as a Size.
  /// </summary>
  public interface IVideo : IPlayableMedia, IMedia, IDataItem, IObjectIdKeyDataItem, IMobileItemSync
  {
    Size Resolution { get; }
  }
}
