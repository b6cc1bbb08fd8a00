/*
 * Describes one file or folder entry on the device, as returned by the file manager's lookup and
 * listing calls. It carries size, access flags, times and child-folder presence.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IDeviceFileInfo
    {
        string Name { get; }
        string Path { get; }
        long Length { get; }
        FileAttribute FileAttributes { get; }
        bool IsFolder { get; }
        DateTime CreationTime { get; }
        DateTime LastWriteTime { get; }

        string ShortCutPath { get; }
        bool HasChildFolder { get; }
    }
}
