/*
 * Controls a helper package on the device. It reports the package's version, presence and root
 * power, and can start, stop, install as a task, uninstall and run commands.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IDaemonManager
    {
        string PackageName { get; }
        string Version { get; }
        bool Exists { get; }
        bool HasRootPower { get; }
        event EventHandler DaemonRequestRootPowerHandler;

        bool Start();
        bool Stop();
        IAsyncTask Install(string daemonPath, SyncCompletedHandler completed);
        bool UnInstall();

        bool StopAllAdb();
        string[] GetAdbDevices();

        string Execute(string cmd, string param);
    }
}
