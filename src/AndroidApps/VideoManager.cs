/*
 * Keeps the local copy of an Android device's video library, grouped into folders, and syncs it
 * with the device through the session's IQ packets. Load and LoadPages start a paged movie
 * request, and each page arrives in OnLoadResponse, which rebuilds the folders and videos and sets
 * the shared sync state. Save gathers the changed videos of every folder into one multi-query
 * task. ClearAll asks the device to remove all videos. The folder list, the sync state and the
 * path map carried between pages are shared by all these calls.
 */
using System;
using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
	class VideoManager : IVideoManager
	{
		private AndroidDevice device;
		private VideoFolderList folderList;
		private SyncState syncState;
		/// <summary>
		/// Holds the videos taken out of their folders on the first page, keyed by lowercased path.
		/// It is kept across pages so that later pages can still match them, and it is emptied once
		/// the last page is handled.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, Video> loadVideosByPath = new System.Collections.Generic.Dictionary<string, Video>();
		
		public VideoManager(AndroidDevice device)
		{
			this.device = device;
			this.folderList = new VideoFolderList(this);
		}

		IVideoFolderList IVideoManager.Folders
		{
			get { return this.folderList; }
		}

		public AndroidDevice Device
		{
			get { return this.device; }
		}

		public Session Session
		{
			get { return this.device.Session; }
		}

		public VideoFolderList FolderList
		{
			get { return this.folderList; }
		}

		public int MovieCount
		{
			get
			{
				// Sums Items.Count over all folders, so folders holding 3 and 5 videos give 8.
				int c = 0;
				foreach (VideoFolder folder in this.folderList)
				{
					c = c + folder.Items.Count;
				}
				return c;
			}
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Batch; }
		}

		public SyncState SyncState
		{
			get { return this.syncState; }
		}

		public int SyncVersion
		{
			get { return this.folderList.SyncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Read | MobileSyncSupports.Write; }
		}

		private static string[] supportFileExtensions = new string[] { "mp4", "3gp", "m4v" };
		public string[] SupportFileExtensions
		{
			get { return supportFileExtensions; }
		}

		public IEncodeParams EncodeParams
		{
			get
			{
				return EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Video, A.DevicePlatform.Android);
			}
		}

		/// <summary>
		/// Drops the sync state and all folders locally; nothing is sent to the device.
		/// </summary>
		internal void Reset()
		{
			this.syncState = SyncState.None;
			this.folderList.ListClear();
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			return this.LoadPages(20, null, callback, userState);
		}

		public IAsyncTask LoadPages(int pageSize, SyncPageReadHandler pageRead, SyncCompletedHandler completed, object userState)
		{
			this.syncState = SyncState.Loading;
			return MediaRequests.LoadMovies(this.device.Session, pageSize, this.OnLoadResponse, pageRead, completed, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return Save(callback, null, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			// The state stays Saving unless OnSaveCompleted sees Success, so a failed save never
			// marks the data as loaded.
			this.syncState = SyncState.Saving;
			MultiIQQueryTask task = new MultiIQQueryTask(this.device.Session, this.OnSaveCompleted, allCompleted, userState);
			foreach (VideoFolder folder in this.folderList)
			{
				foreach (Video video in folder.Items.GetChanges())
				{
					task.Add(video.GetSaveTask(itemCompleted, userState));
				}
			}
			task.Start();
			return task;
		}

		private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				this.syncState = SyncState.Loaded;
			}
		}

		private void OnLoadResponse(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				VideoResponse response = e.GetResponse<VideoResponse>();
				// A new map is built for every page and filled with the existing folders only on
				// the first page, so on later pages an unknown id falls back to the lookup by
				// parent path.
				var foldersById = new System.Collections.Generic.Dictionary<int, VideoFolder>();
				if (e.IsFirstPage)
				{
					this.loadVideosByPath.Clear();
				}
				var videosByPath = this.loadVideosByPath;

				if (e.IsFirstPage)
				{
					foreach (VideoFolder folder in this.folderList)
					{
						if (!foldersById.ContainsKey(folder.Id))
						{
							foldersById.Add(folder.Id, folder);
						}
						// Walks backwards because each video is removed by index. Only videos
						// flagged as having a device database record go into the map for matching;
						// the rest are dropped.
						for (int i = folder.Items.Count - 1; i >= 0; i--)
						{
							Video video = (Video)folder.Items[i];
							folder.Items.ListRemoveAt(i);
							if ((video.Attributes & MediaFlags.ExistDatabaseRecordInDevice) == MediaFlags.ExistDatabaseRecordInDevice)
							{
								videosByPath.Add(video.Path.ToLower(), video);
							}
						}
					}
				}

				if (response.items != null)
				{
					foreach (var node in response.items)
					{
						if (node.folder != null && node.folder.id != 0)
						{
							if (!string.IsNullOrEmpty(node.path))
							{
								int folderId = node.folder.id;
								VideoFolder targetFolder;
								if (!foldersById.TryGetValue(folderId, out targetFolder))
								{
									var parentPath = ConvertHelper.GetParentPath(node.path);
									if (!string.IsNullOrEmpty(parentPath))
									{
										// A folder found by path is used but not added to
										// foldersById. A node whose path has no parent gets no
										// folder and is skipped.
										if ((targetFolder = this.folderList.Find(parentPath)) == null)
										{
											targetFolder = new VideoFolder(this, node.folder, parentPath, FolderCategory.Video);
											this.folderList.ListAdd(targetFolder);
											// Accepted as the phone's own, as the photo folders are,
											// so a later delete or rename is sent to the phone.
											targetFolder.AcceptChanges();
											foldersById.Add(folderId, targetFolder);
										}
									}
								}

								if (targetFolder != null)
								{
									// Clearing NewAdded marks the folder as holding device
									// content, and the last-page cleanup relies on that.
									targetFolder.SetNewAdded(false);
									Video video;
									// Matching ignores case, so /sdcard/Movies/A.MP4 finds a video
									// stored as /sdcard/movies/a.mp4. A matched video is updated
									// in place but stays in the map.
									if (videosByPath.TryGetValue(node.path.ToLower(), out video))
									{
										video.Load(node);
										video.AcceptChanges();
									}
									else
									{
										video = new Video(targetFolder, node);
										targetFolder.Items.ListAdd(video);
										video.AcceptChanges();
									}
								}
							}
						}
					}

					if (e.IsLastPage)
					{
						// The value of StorageInfos.sdcardRoot is used as
						// the root folder path.
						var rootPath = device.StorageInfos.sdcardRoot;
						var videoRootFolder = folderList.Find(rootPath);
						if (videoRootFolder == null && folderList.Count == 0)
						{
							videoRootFolder = new VideoFolder(this, rootPath, FolderCategory.Video, FolderAttributes.None | FolderAttributes.None);
							folderList.Add(videoRootFolder);
						}
						// Every video still in the map, matched or not, is put back into the
						// folder it belonged to before the first page.
						foreach (var orphan in videosByPath.Values)
						{
							orphan.Folder.Items.ListAdd(orphan);
						}
						videosByPath.Clear();
						// Runs backwards because folders are removed by index. Empty folders are
						// removed unless they are the root or still flagged NewAdded.
						for (int i = folderList.Count - 1; i >= 0; i--)
						{
							var folder = (VideoFolder)folderList[i];
							if (folder != videoRootFolder)
							{
								if (!folder.IsNewAdded)
								{
									if (folder.Items.Count == 0)
									{
										folderList.RemoveAt(i);
									}
								}
							}
						}
					}
				}
				if (e.IsLastPage)
				{
					this.syncState = SyncState.Loaded;
				}
			}
			else
			{
				// Any state other than response marks the whole load as failed, whatever page it
				// arrived on.
				this.syncState = SyncState.Error; 
			}
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			// Sends one set packet with the remove action for video media. The local list is
			// cleared only when the device answers with a response, and the sync state is left
			// unchanged.
			return this.Session.SendIQPacket(new IQPacket(IQPacketType.set, new MediaIQQuery("video", MediaAction.remove)), this.OnClearAllResponse, completed, userState);
		}

		private void OnClearAllResponse(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				this.folderList.ListClear();
			}
		}
	}
}
