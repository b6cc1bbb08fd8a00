namespace ZALRELIN.Device
{
  /// <summary>
  /// Keys an item by an object id whose concrete type this interface leaves open.
  /// </summary>
  public interface IObjectIdKeyDataItem
  {
    object Id { get; }
  }
}
