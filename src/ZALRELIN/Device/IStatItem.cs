namespace ZALRELIN.Device
{
    /// <summary>
    /// Statistic that pairs an item count with a size.
    /// </summary>
    public interface IStatItem
    {
        int Count { get; }

        long Size { get; }
    }
}
