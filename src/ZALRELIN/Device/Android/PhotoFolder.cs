/*
 * Represents one photo folder on the device as an editable record of id, title and path, together
 * with its photo list and category and attribute flags. The sync manager builds it either from a
 * folder node in a device response or from a local path. When saved, its pending change state
 * becomes a single remove, rename or create request.
 */
using System;
using System.IO;
using System.Drawing;
using System.Xml.Serialization;
using AndroidApps;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	public class PhotoFolder : DataItem<PhotoFolder.FolderRecord>, IPhotoFolder, IMediaFolder, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
	{
		#region PhotoFolder.FolderRecord

		/// <summary>
		/// Plain field record tracked by DataItem; its OriginalRecord copy supplies the old path
		/// for renames.
		/// </summary>
		public class FolderRecord : DataRecord
		{
			public int id;
			public string title;
			public string path;

			public FolderRecord() { }
			public void FromNode(MediaFolderNode node, string path)
			{
				id = node.id;
				title = node.name;
				this.path = path;
			}
		}

		#endregion

		private AndroidPhotoSync _syncManager;
		private FolderCategory _category;
		private FolderAttributes _attributes;
		private PhotoList _items;

		/// <summary>
		/// Folders made from a path default to modifiable and new-added, meaning they exist only on
		/// the desktop.
		/// </summary>
		internal PhotoFolder(AndroidPhotoSync syncManager, string folderPath, FolderCategory category) : this(syncManager, folderPath, category, FolderAttributes.None | FolderAttributes.CanModify | FolderAttributes.NewAdded) { }
		internal PhotoFolder(AndroidPhotoSync syncManager, string folderPath, FolderCategory category, FolderAttributes flags)
		{
			_syncManager = syncManager;
			_category = category;

			Record.id = 0;
			string parent = syncManager.Device.StorageInfos.sdcardRoot;
			// An empty path becomes the sdcard root, a bare name with no parent is combined under
			// the root, and a full path is kept; the title is the last segment of the path.
			if (String.IsNullOrEmpty(folderPath)) Record.path = folderPath = parent;
			else if (String.IsNullOrEmpty(ConvertHelper.GetParentPath(folderPath))) Record.path = ConvertHelper.CombinePath(parent, folderPath);
			else Record.path = folderPath;
			Record.title = System.IO.Path.GetFileName(folderPath);
			// Platform folders take the fixed id 3, which the node constructor below maps back to
			// Platform without CanModify.
			if (category == FolderCategory.Platform) Record.id = 3;

			this._items = new PhotoList(this);
			_attributes = flags;
		}
		internal PhotoFolder(AndroidPhotoSync syncManager, MediaFolderNode node, string path)
		{
			_syncManager = syncManager;

			Record.FromNode(node, path);
			if (Record.id != 3)
			{
				_category = FolderCategory.None;
				_attributes = FolderAttributes.None | FolderAttributes.CanModify;
			}
			else
			{
				_category = FolderCategory.Platform;
				_attributes = FolderAttributes.None;
			}

			this._items = new PhotoList(this);
		}

		#region IObjectIdKeyDataItem members

		object IObjectIdKeyDataItem.Id { get { return Record.id; } }

		#endregion
		#region IPhotoFolder members

		IPhotoList IPhotoFolder.Items { get { return _items; } }

		#endregion
		#region Properties

		internal AndroidPhotoSync SyncManager { get { return _syncManager; } }
		public int Id
		{
			set
			{
				if (Record != null) Record.id = value;
			}
			get
			{
				return Record.id;
			}
		}
		public string Title 
		{
			set
			{
				// An unchanged title returns early; otherwise the last path segment is replaced,
				// so if GetParentPath gives "/sdcard/DCIM" and the title is "Camera", the path
				// becomes "/sdcard/DCIM/Camera".
				if (value == Record.title) return;

				Record.title = value;
				Record.path = ConvertHelper.GetParentPath(Record.path) + '/' + value;
			}
			get
			{
				return Record.title;
			}
		}
		public FolderCategory Category { get { return _category; } }
		public string Path
		{
			set
			{
				Record.path = value;
			}
			get
			{
				return Record.path;
			}
		}
		public bool IsNewAdded
		{
			get { return (_attributes & FolderAttributes.NewAdded) == FolderAttributes.NewAdded; }
		}
		public FolderAttributes Attributes { get { return _attributes; } }
		public PhotoList Items { get { return _items; } }

		#endregion

		internal void SetNewAdded(bool value)
		{
			// Sets or clears only the NewAdded bit, leaving the other attributes unchanged.
			if (value) _attributes |= FolderAttributes.NewAdded;
			else _attributes &= ~FolderAttributes.NewAdded;
		}

		#region IMediaFolder members

		public IAsyncTask GetThumbnail(Stream stream, Size imageSize, SyncCompletedHandler completed)
		{
			return null;
		}
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			IQQueryTask task = GetSaveTask(completed, userState);
			// Unchanged folders, and modified folders with id 0, produce no task; null is then
			// returned and nothing is sent.
			if (task != null)
			{
				task.Start(_syncManager.ProtocolSession);
			}
			return task;
		}
		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			IQQueryTask task = null;
			switch (ItemState)
			{
				case DataItemState.Deleted: 
					// A deleted folder with id 0 was never on the device, so it is accepted
					// locally and success is reported at once without any request.
					if (Id != 0) task = GetCreateUpdateTask(MediaAction.remove, _ReadIQResponseHandler, completed, userState);
					else
					{
						AcceptChanges();
						if (completed != null) completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
					}
					break;
				case DataItemState.Added:
					task = GetCreateUpdateTask(MediaAction.add, _WriteIQResponseHandler, completed, userState);
					break;
				case DataItemState.Modified: 
					if (Id != 0) task = GetCreateUpdateTask(MediaAction.update, _WriteIQResponseHandler, completed, userState);
					break;
			}

			return task;
		}

		#endregion
		#region Create & Update Logical

		private IQQueryTask GetCreateUpdateTask(MediaAction action, IQResponseEventHandler responseHanlder, SyncItemCompletedHandler completed, object userState)
		{
			// Remove deletes the folder's path, update renames its original path to the current one,
			// and add creates the folder.
			IQQuery query = action == MediaAction.remove ? new FileQuery(FileAction.del, this.Path)
				: action == MediaAction.update ? new RenameFileQuery(OriginalRecord.path, this.Path)
				: (IQQuery)new CreateFileQuery(this.Path, true);
			IQPacket packet = new IQPacket(IQPacketType.set, query);
			// The query is sent as a set packet, and DataItemIQQueryTask ties the response to this
			// folder and the caller's callback.
			return new DataItemIQQueryTask(this, packet, responseHanlder, completed, userState);
		}
		private void _WriteIQResponseHandler(object sender, IQResponseEventArgs e)
		{
		}

		#endregion
		#region Read IQ Logical

		private void _ReadIQResponseHandler(object sender, IQResponseEventArgs e)
		{
		}

		#endregion
	}
}
