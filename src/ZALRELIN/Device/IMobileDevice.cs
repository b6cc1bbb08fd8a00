/*
 * Represents one mobile device: its connection status, mode, address and port, device information,
 * and managers for files, contacts, messages, photos, music, video, apps, media, calls, calendar
 * and FTP. The connection lifecycle is signalled through events such as BeginConnected,
 * ConnectStepChanged, Connected and DisConnected. Control calls such as Connect, Eject, Reboot and
 * Shutdown return a bool.
 */
using System;
using System.Drawing;

namespace ZALRELIN.Device
{
  public interface IMobileDevice
  {
    bool IsOnline { get; }

    bool IsSDCardExists { get; }

    bool IsRestoreMode { get; }

    DeviceConnectionStatus Status { get; }

    DeviceConnectionMode ConnectionMode { get; }

    string Address { get; }

    int Port { get; }

    IDeviceInfo DeviceInfo { get; }

    IDaemonManager DaemonManager { get; }

    DeviceCapacitabilities Capacitabilities { get; }

    IDeviceSettings Settings { get; }

    IDataStatistics Statistics { get; }

    IStorageSpaceInfos StorageInfos { get; }

    IFileManager FileManager { get; }

    IContactManager ContactManager { get; }

    ISmsManager SmsManager { get; }

    IPhotoManager PhotoManager { get; }

    IMusicManager MusicManager { get; }

    IVideoManager VideoManager { get; }

    IAppManager AppManager { get; }

    IMediaLibManager MediaManager { get; }

    ICallManager CallManager { get; }

    ICalendarManager CalendarManager { get; }

    IFtpManager FtpManager { get; }

    event EventHandler BeginConnected;

    event EventHandler EndConnected;

    event ConnectionStepChangedEventHandler ConnectStepChanged;

    event EventHandler Connected;

    event EventHandler DisConnected;

    event EventHandler EnteredRestoreMode;

    event EventHandler LeavedRestoreMode;

    DeviceConnectPrepareStatus ConnectPrepareCheck();

    bool Connect();

    /// <summary>
    /// Asynchronous counterpart of Connect; the task it returns is the one EndConnect takes,
    /// together with an isCancel flag.
    /// </summary>
    IAsyncTask BeginConnect(AsyncCallback callback, object state);

    void EndConnect(IAsyncTask task, bool isCancel);

    void CancelConnect();

    bool DisConnect();

    IAsyncTask WaitReady(WaitReadyState expectState, SyncCompletedHandler callback, object state);

    bool Eject();

    bool EnterRestoreMode();

    bool LeaveRestoreMode();

    bool Shutdown();

    bool Reboot();

    Bitmap GetScreenshot();
  }
}
