/*
 * Declares an audio category keyed by an integer Id, with a read-only title.
 */
namespace ZALRELIN.Device
{
    public interface IAudioCategory : IIntIdKeyDataItem
    {
        string Title { get; }
    }
}
