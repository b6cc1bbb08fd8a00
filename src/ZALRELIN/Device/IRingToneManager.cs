/*
 * Keeps system ring tones and user ring tones in separate lists.
 */
namespace ZALRELIN.Device
{
  public interface IRingToneManager
  {
    IRingToneList SysRingTones { get; }

    IRingToneList UserRingTones { get; }
  }
}
