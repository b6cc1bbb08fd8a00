/*
 * Gives an Android device a file-system interface by turning each operation into a request on the
 * device session or a task on the device's transfer coordinator. Blocking methods such as Delete,
 * Rename, GetFileInfo and the listing calls start a request and then wait on it. WriteFile,
 * ReadFile, GetThumbnail, Search and MoveFile hand the pending task back to the caller instead.
 * The listing calls pass a FileListState as user state, so that OnFilesResponse can append each
 * returned node, with its path built from the requested folder, to the caller's list. Media type
 * is judged by file extension alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
	internal class AndroidFileManager : IFileManager, IUpdateDirectoryUserID
	{
		private AndroidDevice device;

		/// <summary>
		/// Upper-case extensions without the dot, matched exactly by GetMediaType. "3GP" is also in
		/// AudioExtensions, and audio is checked first, so a .3gp file counts as audio.
		/// </summary>
		public static string[] VideoExtensions = new string[]
		{
			"MP4",
			"3GP",
			"MPEG",
			"MPG",
			"DAT",
			"AVI",
			"MOV",
			"ASF",
			"WMV",
			"VOB",
			"MKV",
			"FLV",
			"F4V",
			"RM",
			"RMVB",
			"MOD",
			"MTS",
			"M2TS",
			"M2T",
			"TP",
			"TRP",
			"TS",
			"H.264",
			"M4V"
		};

		public static string[] AudioExtensions = new string[]
		{
			"AAC",
			"AC3",
			"APE",
			"AIF",
			"AIFF",
			"AMR",
			"AU",
			"FLAC",
			"M3U",
			"M4A",
			"MKA",
			"MPA",
			"MP2",
			"MP3",
			"OGG",
			"WAV",
			"WMA",
			"3G2",
			"3GP",
			"RA",
			"RAM"
		};

		public static string[] ImageExtensions = new string[]
		{
			"JPG",
			"JPEG",
			"BMP",
			"PNG",
			"TIF",
			"ICO"
		};

		/// <summary>
		/// The same coordinator that WriteFile and ReadFile use directly.
		/// </summary>
		public TransferCoordinator Transfers
		{
			get
			{
				return this.device.Transfers;
			}
		}

		internal AndroidFileManager(AndroidDevice device)
		{
			this.device = device;
		}

		public IAsyncTask WriteFile(string deviceFile, Stream sourceStream, SyncCompletedHandler completed, object userState)
		{
			return this.device.Transfers.AddSendTask(sourceStream, deviceFile, false, completed, userState);
		}

		public IAsyncTask ReadFile(string deviceFile, Stream destStream, SyncCompletedHandler completed, object userState)
		{
			return this.device.Transfers.AddReceiveTask(deviceFile, destStream, false, completed, userState);
		}

		public IAsyncTask ReadFile(string deviceFile, string destFile, SyncCompletedHandler completed, object userState)
		{
			return this.device.Transfers.AddReceiveFileTask(deviceFile, destFile, completed, userState);
		}

		public Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options)
		{
			return DeviceFileStream.Create(this.device, deviceFile, mode, options, 60000, null, null);
		}

		public MediaType GetMediaType(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return MediaType.Unknown;
			}
			// Example: "Clip.mp4" gives ".mp4", which is trimmed to "mp4" and upper-cased to "MP4"
			// and so matches VideoExtensions. A name with no dot gives an empty extension and
			// falls through to Unknown.
			string extension = Path.GetExtension(fileName).TrimStart(new char[] { '.' }).ToUpper();
			// Audio is tested before video, so an extension found in both lists yields Audio.
			if (Array.Exists<string>(AndroidFileManager.AudioExtensions, (string candidate) => candidate == extension))
			{
				return MediaType.Audio;
			}
			if (Array.Exists<string>(AndroidFileManager.VideoExtensions, (string candidate) => candidate == extension))
			{
				return MediaType.Video;
			}
			if (Array.Exists<string>(AndroidFileManager.ImageExtensions, (string candidate) => candidate == extension))
			{
				return MediaType.Image;
			}
			return MediaType.Unknown;
		}

		public IAsyncTask GetThumbnail(Stream stream, string path, Size resolution, SyncCompletedHandler completed, object userState)
		{
			// The thumbnail kind follows GetMediaType on the path, so an unrecognised extension
			// still issues a request, with ThumbnailType.none.
			MediaType mediaType = this.GetMediaType(path);
			ThumbnailType thumbnailType;
			switch (mediaType)
			{
			case MediaType.Audio:
				thumbnailType = ThumbnailType.audio;
				break;
			case MediaType.Video:
				thumbnailType = ThumbnailType.video;
				break;
			case MediaType.Image:
				thumbnailType = ThumbnailType.image;
				break;
			default:
				thumbnailType = ThumbnailType.none;
				break;
			}
			return this.Transfers.AddReceiveThumbnailTask(0, resolution, path, stream, false, thumbnailType, completed, userState);
		}

		public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
		{
			// OnSearchResponse turns the items of each successful response into a list of paths
			// set on the event's SyncItems.
			return FileRequests.RequestSearch(this.device.Session, 50, path, key, new IQResponseEventHandler(this.OnSearchResponse), pageCompleted, callback, userState);
		}

		public bool Delete(string path)
		{
			IAsyncTask asyncTask = FileRequests.DeleteFile(this.device.Session, path, null);
			// Returns WaitDone's result, so a request that does not finish within the 60000 limit
			// reports false.
			return asyncTask.WaitDone(60000);
		}

		public bool Rename(string ExistingFileName, string FileName)
		{
			// Same pattern as Delete, but with a wait limit of 20000.
			IAsyncTask asyncTask = FileRequests.RenameFile(this.device.Session, ExistingFileName, FileName, null);
			return asyncTask.WaitDone(20000);
		}

		public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
		{
			// A single request serves both actions: copy selects FileAction.copy, otherwise the
			// source is moved.
			return this.device.Session.SendIQPacket(new IQPacket(IQPacketType.@set, new CopyFileQuery((!copy) ? FileAction.move : FileAction.copy, srcFileName, destFileName)), completed, userState);
		}

		public bool Exists(string path)
		{
			// Costs a full property request, and any failed or unfinished request also reads as
			// not existing.
			return this.GetFileInfo(path) != null;
		}

		public string GetFileMd5(string path)
		{
			// md5 is set only when the handler sees a successful response. A failed request, or
			// one that does not finish within the wait, therefore returns an empty string and no
			// error.
			string md5 = string.Empty;
			IQResponseEventHandler iqHandler = delegate(object sender, IQResponseEventArgs arg)
			{
				if (arg.State == IQResponseType.response)
				{
					FileMd5Response response = arg.GetResponse<FileMd5Response>();
					md5 = response.MD5;
				}
			};
			IAsyncTask asyncTask = FileRequests.GetFileMd5(this.device.Session, path, iqHandler);
			asyncTask.WaitDone(60000);
			return md5;
		}

		public IDeviceFileInfo GetFileInfo(string path)
		{
			IIQAsyncResult iIQAsyncResult = FileRequests.GetFileInfo(this.device.Session, path, null);
			// Returns null when the wait fails, when the response carries no item, or when the
			// item reports that it does not exist.
			if (iIQAsyncResult.WaitDone())
			{
				FilePropResponse response = iIQAsyncResult.Response.GetResponse<FilePropResponse>();
				if (response.item != null && response.item.isexists)
				{
					return new DeviceFileInfo(response.item);
				}
			}
			return null;
		}

		public long FileSize(string path)
		{
			IDeviceFileInfo deviceFileInfo = this.GetFileInfo(path);
			if (deviceFileInfo != null)
			{
				return deviceFileInfo.Length;
			}
			// -1 marks a path that is missing or could not be read, which keeps it distinct from
			// an empty file's length of 0.
			return -1L;
		}

		public bool CreateDirectory(string path)
		{
			IIQAsyncResult iIQAsyncResult = FileRequests.CreateDirectory(this.device.Session, path, null, null, null);
			return iIQAsyncResult.WaitDone();
		}

		/// <summary>
		/// Non-blocking form of CreateDirectory that lets the caller supply the response handler,
		/// the completion handler and the state.
		/// </summary>
		public IIQAsyncResult CreateDirectoryRequest(string path, IQResponseEventHandler responseHandler, SyncCompletedHandler completed, object userState)
		{
			return FileRequests.CreateDirectory(this.device.Session, path, responseHandler, completed, userState);
		}

		public bool UpdateDirectoryUserId(string path)
		{
			IIQAsyncResult iIQAsyncResult = FileRequests.UpdateDirectoryUserID(this.device.Session, path, null);
			return iIQAsyncResult.WaitDone();
		}

		public bool DeleteDirectoryTree(string path)
		{
			return this.DeleteDirectory(path, true);
		}

		public bool DeleteDirectory(string path, bool recursive)
		{
			// Without recursion the directory is deleted only if it lists no files or subfolders.
			if (!recursive)
			{
				// A null listing counts as empty, so the delete goes ahead.
				IDeviceFileInfo[] files = this.GetFileAndDirectories(path);
				if (files != null && files.Length > 0)
				{
					return false;
				}
			}
			// Directories are removed with the same DeleteFile request used for files.
			IIQAsyncResult iIQAsyncResult = FileRequests.DeleteFile(this.device.Session, path, null);
			return iIQAsyncResult.WaitDone();
		}

		public IDeviceFileInfo[] GetFiles(string path)
		{
			// OnFilesResponse fills results through the state object. The WaitDone result is
			// ignored, so a failed request returns whatever was gathered, possibly an empty array.
			List<DeviceFileInfo> results = new List<DeviceFileInfo>();
			AndroidFileManager.FileListState state = new AndroidFileManager.FileListState(path, results);
			IIQAsyncResult iIQAsyncResult = FileRequests.GetFiles(this.device.Session, 50, path, FileSearchOption.file, false, new IQResponseEventHandler(this.OnFilesResponse), null, null, state);
			iIQAsyncResult.WaitDone();
			return results.ToArray();
		}

		public IDeviceFileInfo[] GetDirectories(string path)
		{
			List<DeviceFileInfo> results = new List<DeviceFileInfo>();
			AndroidFileManager.FileListState state = new AndroidFileManager.FileListState(path, results);
			IIQAsyncResult iIQAsyncResult = FileRequests.GetFiles(this.device.Session, 50, path, FileSearchOption.dir, true, new IQResponseEventHandler(this.OnFilesResponse), null, null, state);
			iIQAsyncResult.WaitDone();
			return results.ToArray();
		}

		public IDeviceFileInfo[] GetFileAndDirectories(string path)
		{
			List<DeviceFileInfo> results = new List<DeviceFileInfo>();
			AndroidFileManager.FileListState state = new AndroidFileManager.FileListState(path, results);
			IIQAsyncResult iIQAsyncResult = FileRequests.GetFiles(this.device.Session, 50, path, FileSearchOption.all, true, new IQResponseEventHandler(this.OnFilesResponse), null, null, state);
			iIQAsyncResult.WaitDone();
			return results.ToArray();
		}

		/// <summary>
		/// Appends every node of a response to the caller's list. Each entry's path is built from
		/// the requested folder with ConvertHelper.CombinePath.
		/// </summary>
		private void OnFilesResponse(object sender, IQResponseEventArgs args)
		{
			FileResponse response = args.GetResponse<FileResponse>();
			if (response.items != null)
			{
				AndroidFileManager.FileListState state = (AndroidFileManager.FileListState)args.UserState;
				foreach (FileResponse.FileNode fileNode2 in response.items)
				{
					DeviceFileInfo item = new DeviceFileInfo(fileNode2, state.RootPath);
					state.Results.Add(item);
				}
			}
		}

		/// <summary>
		/// Only a successful response that has items sets SyncItems, and then to an ArrayList
		/// holding just each node's path string.
		/// </summary>
		private void OnSearchResponse(object sender, IQResponseEventArgs args)
		{
			if (args.State == IQResponseType.response)
			{
				FileSearchResponse response = args.GetResponse<FileSearchResponse>();
				if (response.items != null)
				{
					ArrayList arrayList = new ArrayList();
					foreach (FileSearchResponse.SearchFileNode searchFileNode in response.items)
					{
						arrayList.Add(searchFileNode.path);
					}
					args.SyncItems = arrayList;
				}
			}
		}

		/// <summary>
		/// False both for a missing path and for an existing file.
		/// </summary>
		public bool IsDirectory(string path)
		{
			IDeviceFileInfo deviceFileInfo = this.GetFileInfo(path);
			return deviceFileInfo != null && deviceFileInfo.IsFolder;
		}

		/// <summary>
		/// Carries the requested folder and the shared result list from a listing method into
		/// OnFilesResponse through the request's user state.
		/// </summary>
		private class FileListState
		{
			public string RootPath;

			public List<DeviceFileInfo> Results;

			public FileListState(string RootPath, List<DeviceFileInfo> Results)
			{
				this.RootPath = RootPath;
				this.Results = Results;
			}
		}
	}
}
