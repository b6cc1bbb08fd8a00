namespace ZALRELIN.Device
{
  /// <summary>
  /// Sound settings that load and save through the sync contracts: ringer and media volume,
  /// ringtone strings for call, notification and alarm, and silent and vibrate flags.
  /// </summary>
  public interface ISoundSetting : IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    int RingerVolume { get; set; }

    int MediaVolume { get; set; }

    string CallRingtone { get; set; }

    string NotifyRingtone { get; set; }

    string AlarmRingtone { get; set; }

    bool Silent { get; set; }

    bool Vibrate { get; set; }
  }
}
