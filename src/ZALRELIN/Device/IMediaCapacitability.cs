namespace ZALRELIN.Device
{
  /// <summary>
  /// Reports which file extensions a media store accepts and which encode parameters it uses.
  /// </summary>
  public interface IMediaCapacitability
  {
    string[] SupportFileExtensions { get; }

    IEncodeParams EncodeParams { get; }
  }
}
