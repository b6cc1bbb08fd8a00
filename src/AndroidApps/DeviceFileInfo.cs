/*
 * Holds read-only file metadata built from protocol nodes. There are three ways to build it: from
 * a property node as returned to GetFileInfo, from a listing node plus its parent folder, or from
 * a bare path. Timestamps are converted from Unix seconds, and the canread and canwrite flags
 * become FileAttribute bits.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
	internal class DeviceFileInfo : IDeviceFileInfo
	{
		private string name;

		private string path;

		private long length;

		/// <summary>
		/// Starts with no flags and only ever gains Read or Write, so a node with neither flag
		/// leaves it empty.
		/// </summary>
		private FileAttribute attributes;

		private bool isFolder;

		private bool hasChildFolder;

		private DateTime creationTime;

		private DateTime lastWriteTime;

		private string shortCutPath;

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string Path
		{
			get
			{
				return this.path;
			}
		}

		public long Length
		{
			get
			{
				return this.length;
			}
		}

		public FileAttribute FileAttributes
		{
			get
			{
				return this.attributes;
			}
		}

		public DateTime CreationTime
		{
			get
			{
				return this.creationTime;
			}
		}

		public DateTime LastWriteTime
		{
			get
			{
				return this.lastWriteTime;
			}
		}

		public bool IsFolder
		{
			get
			{
				return this.isFolder;
			}
		}

		public string ShortCutPath
		{
			get
			{
				return this.shortCutPath;
			}
		}

		public bool HasChildFolder
		{
			get
			{
				return this.hasChildFolder;
			}
		}

		/// <summary>
		/// The path is taken as sent. hasChildFolder stays false because a property node supplies
		/// no such value.
		/// </summary>
		public DeviceFileInfo(FilePropResponse.FilePropNode node)
		{
			this.name = System.IO.Path.GetFileName(node.name);
			this.path = node.path;
			this.length = node.length;
			this.creationTime = ConvertHelper.FromUnixSeconds(node.addtime);
			this.lastWriteTime = ConvertHelper.FromUnixSeconds(node.lastmodified);
			if (node.canread)
			{
				this.attributes |= FileAttribute.Read;
			}
			if (node.canwrite)
			{
				this.attributes |= FileAttribute.Write;
			}
			this.isFolder = node.isdir;
			this.shortCutPath = node.shortcutpath;
		}

		public DeviceFileInfo(FileResponse.FileNode node, string parentPath)
		{
			this.name = System.IO.Path.GetFileName(node.name);
			// The path is the parent joined to the node name with ConvertHelper.CombinePath. With
			// a null parent, the node name alone becomes the path.
			if (parentPath != null)
			{
				this.path = ConvertHelper.CombinePath(parentPath, node.name);
			}
			else
			{
				this.path = node.name;
			}
			this.length = node.length;
			this.creationTime = ConvertHelper.FromUnixSeconds(node.addtime);
			this.lastWriteTime = ConvertHelper.FromUnixSeconds(node.lastmodified);
			if (node.canread)
			{
				this.attributes |= FileAttribute.Read;
			}
			if (node.canwrite)
			{
				this.attributes |= FileAttribute.Write;
			}
			this.isFolder = node.isdir;
			this.shortCutPath = node.shortcutpath;
			this.hasChildFolder = node.haschild;
		}

		/// <summary>
		/// Path-only form that leaves length at 0, no attributes, default times and both flags
		/// false.
		/// </summary>
		public DeviceFileInfo(string path)
		{
			this.path = path;
			this.name = System.IO.Path.GetFileName(path);
		}
	}
}
