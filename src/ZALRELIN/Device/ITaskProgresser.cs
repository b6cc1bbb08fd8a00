namespace ZALRELIN.Device
{
  /// <summary>
  /// Holds a progress percentage and accepts new values through OnProgress.
  /// </summary>
  public interface ITaskProgresser
  {
    int ProgressPercentage { get; }

    void OnProgress(int percent);
  }
}
