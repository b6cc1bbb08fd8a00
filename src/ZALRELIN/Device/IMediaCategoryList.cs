using System.Collections;

namespace ZALRELIN.Device
{
  /// <summary>
  /// Indexed collection of media categories with a membership check; this interface declares no add
  /// or remove.
  /// </summary>
  public interface IMediaCategoryList : ICollection, IEnumerable
  {
    IMediaCategory this[int index] { get; }

    bool Contains(IMediaCategory value);
  }
}
