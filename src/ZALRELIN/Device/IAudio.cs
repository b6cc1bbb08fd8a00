/*
 * Marks a playable media item as audio; it declares nothing beyond IPlayableMedia.
 */
namespace ZALRELIN.Device
{
    public interface IAudio : IPlayableMedia
    {
    }
}
