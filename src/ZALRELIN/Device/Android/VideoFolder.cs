/*
 * Models one device video folder as a change-tracked data item whose record holds its id, title
 * and path, and turns its pending change into a file request. A folder comes either from a path
 * created locally, with id 0, or from a device folder node during a load. GetSaveTask then uses
 * the item state to choose between a delete, create or rename request, and Save starts that
 * request on the manager's session.
 */
using System.Drawing;
using System.IO;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	public class VideoFolder : DataItem<VideoFolder.FolderRecord>, IVideoFolder
	{
		/// <summary>
		/// A plain record tracked by the base class. FromNode copies the id and name from the node
		/// but takes the path separately.
		/// </summary>
		public class FolderRecord : DataRecord
		{
			public int id;
			public string title;
			public string path;

			public FolderRecord() { }

			public void FromNode(MediaFolderNode node, string path)
			{
				this.id = node.id;
				this.title = node.name;
				this.path = path;
			}
		}
		
		private AndroidApps.VideoManager manager;
		private VideoList items;
		private FolderCategory category;
		private FolderAttributes attributes;
		
		/// <summary>
		/// Builds a folder that is not yet on the device, so its id stays 0. The one exception is
		/// the Undefined category, which gets 3, the same id that the node constructor maps back to
		/// Undefined.
		/// </summary>
		internal VideoFolder(AndroidApps.VideoManager manager, string path, FolderCategory category, FolderAttributes attributes)
		{
			this.manager = manager;
			base.Record.id = 0;
			var rootPath = manager.Device.StorageInfos.sdcardRoot;
			// A bare name with no parent is placed under the storage root, so Clips becomes
			// CombinePath(root, "Clips"). A path that already has a parent is kept as given.
			if (string.IsNullOrEmpty(AndroidApps.ConvertHelper.GetParentPath(path)))
			{
				base.Record.path = AndroidApps.ConvertHelper.CombinePath(rootPath, path);
			}
			else
			{
				base.Record.path = path;
			}
			base.Record.title = System.IO.Path.GetFileName(path);
			if (category == FolderCategory.Undefined)
			{
				base.Record.id = 3;
            }
            this.category = category;
			this.attributes = attributes;
			this.items = new VideoList(this);
		}

		internal VideoFolder(AndroidApps.VideoManager manager, MediaFolderNode node, string path, FolderCategory category)
		{
			this.manager = manager;
			base.Record.FromNode(node, path);
			if (base.Record.id == 3)
			{
				this.category = FolderCategory.Undefined;
				this.attributes = FolderAttributes.None;
			}
			else
			{
				this.category = FolderCategory.Video;
				this.attributes = FolderAttributes.None | FolderAttributes.None;
			}
			this.items = new VideoList(this);
		}

		#region IObjectIdKeyDataItem

		object IObjectIdKeyDataItem.Id
		{
			get { return base.Record.id; }
		}

		#endregion

		#region IVideoFolder implements

		IVideoList IVideoFolder.Items
		{
			get { return this.items; }
		}

		#endregion

		internal AndroidApps.VideoManager Manager
		{
			get { return this.manager; }
		}

		public int Id
		{
			get { return base.Record.id; }
		}

		public string Title
		{
			get
			{
				return base.Record.title;
			}
			set
			{
				// Renaming rewrites the last path segment: if GetParentPath of /sdcard/Movies is
				// /sdcard, the title Clips gives /sdcard/Clips. OriginalRecord still holds the old
				// path for the rename request.
				if (value != base.Record.title)
				{
					base.Record.title = value;
					base.Record.path = AndroidApps.ConvertHelper.GetParentPath(base.Record.path) + "/" + value;
				}
			}
		}

		public string Path
		{
			get { return base.Record.path; }
		}

		public FolderCategory Category
		{
			get { return this.category; }
		}

		public bool IsNewAdded
		{
			get { return (this.attributes & FolderAttributes.NewAdded) == FolderAttributes.NewAdded; }
		}

		public FolderAttributes Attributes
		{
			get { return this.attributes; }
		}

		public VideoList Items
		{
			get { return this.items; }
		}

		public void SetNewAdded(bool newAdded)
		{
			if (newAdded)
			{
				this.attributes |= FolderAttributes.NewAdded;
			}
			else
			{
				this.attributes &= ~FolderAttributes.NewAdded;
			}
		}

		public IAsyncTask GetThumbnail(Stream stream, Size imageSize, SyncCompletedHandler completed)
		{
			return null;
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			var task = GetSaveTask(completed, userState);
			if (task != null)
			{
				task.Start(this.manager.Session);
			}
			return task;
		}

		/// <summary>
		/// Returns null when there is nothing to send, so Save starts no task and callers must
		/// allow for a null result.
		/// </summary>
		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			IQQueryTask task = null;
			switch (this.ItemState)
			{
			case DataItemState.Deleted:
				// Id 0 means the device never had the folder, so the delete is only accepted
				// locally and reported as a success without sending a request.
				if (this.Id != 0)
				{
					task = CreateSaveTask(MediaAction.remove, this.OnDeleteResponse, completed, userState);
				}
				else
				{
					AcceptChanges();
					if (completed != null)
					{
						completed.Invoke(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
					}
				}
				break;
			case DataItemState.Added:
				task = CreateSaveTask(MediaAction.add, this.OnSaveResponse, completed, userState);
				break;
			case DataItemState.Modified:
				// A modified folder with id 0 yields no task.
				if (this.Id != 0)
				{
					task = CreateSaveTask(MediaAction.update, this.OnSaveResponse, completed, userState);
				}
				break;
			}
			return task;
		}

		private IQQueryTask CreateSaveTask(MediaAction action, IQResponseEventHandler responseHandler, SyncItemCompletedHandler completed, object userState)
		{
			// Remove deletes the folder's path, update renames its original path to the current one,
			// and add creates the folder.
			IQQuery query = action == MediaAction.remove ? new FileQuery(FileAction.del, this.Path)
				: action == MediaAction.update ? new RenameFileQuery(base.OriginalRecord.path, this.Path)
				: (IQQuery)new CreateFileQuery(this.Path, true);
			var packet = new IQPacket(IQPacketType.set, query);
			return new DataItemIQQueryTask(this, packet, responseHandler, completed, userState);
		}

		private void OnSaveResponse(object sender, IQResponseEventArgs e) { }
		private void OnDeleteResponse(object sender, IQResponseEventArgs e) { }
   }
}
