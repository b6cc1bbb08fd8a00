/*
 * Builds a transfer group of photos from a source device and copies them to a destination device,
 * choosing an iOS or Android strategy by the destination platform. Init turns every non-null
 * source photo into a TransferItem in SubItems and sums the space needed. Transfer first loads the
 * destination library and optionally clears it, then walks the items: images go through
 * TransSinglePhoto, and videos go through TransCameraVideo into the destination video library. The
 * curItem and curTask fields are shared state between these methods; each per-item step sets
 * curItem before calling a helper, and the helper marks it failed on errors. On iOS, album
 * membership is rebuilt afterwards by matching titles.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using MobileTrans.UI;
using System.IO;
using A;
namespace MobileTrans
{
	public class TransferPhotoListItem : TransferMediaListItem
	{
		public TransferPhotoListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask):
			base(initialID, srcDevice, dstDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_Picture;
		
		}



		/// <summary>
		/// Creates one TransferItem per non-null photo, with ids starting at groupID+1, so groupID
		/// 100 and three photos give ids 101, 102 and 103. TotalCount comes from PhotoCount, so it
		/// can differ from the number of items added when null entries are skipped.
		/// </summary>
		protected override void Init() {
			GroupName = "Photos";
			// A null source manager leaves the group with no photos.
			TotalCount = sourceDevice.PhotoManager == null ? 0 : sourceDevice.PhotoManager.PhotoCount;
			int id = groupID+1;
			if(sourceDevice.PhotoManager != null)
			foreach(IPhotoFolder folder in sourceDevice.PhotoManager.Folders) {
				foreach(IPhoto media in folder.Items)
				{
					if(media != null)	{
						var tran = new TransferItem(id, media.Title +'.'+ media.Extension, groupID, media);
						needSpace += media.Size;
						SubItems.Add(tran);
						id++;
					}
				}
			}
			// Tells the destination manager in advance whether it will be cleared; the actual
			// ClearAll runs later, in LoadPhotoInfo.
			destDevice.PhotoManager.MarkNeedClearAll(rootTask.CleanBeforeTransfer);
			IPhotoManager destPhotoManager = destDevice.PhotoManager;
			long cleanupSpace =0;
			// When cleaning first, the space held by destination camera photos is credited back.
			// For example, 500 needed and 200 in camera photos leaves needSpace at 300, and it
			// goes negative if the destination holds more than is sent.
			if(rootTask.CleanBeforeTransfer)
			{
				foreach(IPhotoFolder folder in destPhotoManager.Folders)
				{
					foreach(IPhoto media in folder.Items)
					{
						if(media.Category == MediaCategoryType.CameraPhoto) {
							cleanupSpace+= media.Size;
						}
					}
				}
			}
			needSpace -= cleanupSpace;
		}

		/// <summary>
		/// Returns false only when the task is canceled during loading. Cancellation during copying
		/// still returns true, because per-item results are recorded on each TransferItem's Step.
		/// </summary>
		public override bool Transfer() {
			LoadPhotoInfo();
			if(rootTask.IsCanceled) {
				return false;
			}
			
			// The destination platform, not the source platform, decides which copy strategy is
			// used.
			if(destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS) {
				TransferPhotoToiOS();
			} else {
				TransferPhotoToAndroid();
			}

			return true;
		}


		/// <summary>
		/// Blocks while loading the destination library if it is not yet loaded, then blocks again
		/// while clearing it when CleanBeforeTransfer is set. curTask holds each running task and
		/// is reset to null afterwards. On cancellation, StepState stays Loading.
		/// </summary>
		void LoadPhotoInfo() {
			StepState = StepStates.Loading;
			IPhotoManager source = sourceDevice.PhotoManager;
			IPhotoManager destin = destDevice.PhotoManager;
			if(destin.SyncState != SyncState.Loaded)
			{
				PhoneTransferTrace.Log("[PT]  destDevice.PhotoManager.Load");
				curTask = destin.Load(null, "autofix");
				curTask.WaitDone();
				curTask = null;
			}

			if(rootTask.CleanBeforeTransfer)
			{
				curTask = destin.ClearAll(null, null);
				curTask.WaitDone();
				curTask = null;
			}

			if(rootTask.IsCanceled) {
				return;
			}
			StepState = StepStates.Loaded;
		}

		/// <summary>
		/// Returns the new destination photo, or null on failure. Zero-size files, and unsupported
		/// extensions when the destination is iOS, are rejected with a tooltip key before anything
		/// is created. A null return tells the iOS caller not to map the photo for albums. Relies
		/// on curItem having been set by the caller.
		/// </summary>
		IPhoto TransSinglePhoto(IMedia sourceMedia, IPhotoFolder destFolder)
		{
			
			if(sourceMedia != null && sourceMedia.Size ==0){
				Console.WriteLine(string.Format("Photo file({0}) size is zero.", sourceMedia.Path));
				curItem.FailToolTip = "INF_Transfer_Error_File";
				curItem.Step = DetialStepStates.Failed;
				return null;
			}
			string srcRealFullName = System.IO.Path.GetFileName(sourceMedia.Path);
			string destDstName = srcRealFullName;
			if(destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS && !TransferUtils.IsSupportFile(destDevice.PhotoManager.SupportFileExtensions, srcRealFullName))
			{
				Console.WriteLine(string.Format("Photo file({0}) not Support to copy.", sourceMedia.Path));
				curItem.FailToolTip = "INF_PhoneTransferMain_NotSupportCopy";
				curItem.Step = DetialStepStates.Failed;
				return null;
			}
			// Makes the name unique within destFolder before the item is added.
			destDstName = TransferUtils.CheckDestPhotoExistModifyFilename(destFolder, destDstName);

			IPhoto dstMedia= destFolder.Items.Add(destDstName);
			if(dstMedia != null) {
					if(!TransferMedia(sourceMedia, dstMedia, srcRealFullName, destDstName, destDevice.PhotoManager, false))
						dstMedia = null;
			}
			else
			{
				curItem.Step = DetialStepStates.Failed;
			}
			return dstMedia;
		}

		/// <summary>
		/// Copies every SubItem into the first destination folder whose category is Camera, and
		/// returns without copying anything if there is none. Images that copy successfully are
		/// kept in srcDestMediaMap for a second pass; videos go to the video library and are not
		/// placed in albums.
		/// </summary>
		void TransferPhotoToiOS() {
			StepState = StepStates.Start;
			IPhotoManager sourcePhotoManager = sourceDevice.PhotoManager;
			IPhotoManager destPhotoManager = destDevice.PhotoManager;
			
			List<IPhoto> sourcePhotoList = new List<IPhoto>();
			foreach(TransferItem item in SubItems)
			{
				// The cast holds because Init built every SubItem from a source IPhoto.
				IPhoto media = (IPhoto)item.TransferObject;
				sourcePhotoList.Add(media);
			}
			IPhotoFolder destCameraFolder = null;
			foreach(IPhotoFolder folder in destPhotoManager.Folders)
			{
				if(folder.Category == FolderCategory.Camera)
				{
					destCameraFolder = folder;
					break;
				}
				
			}
			if(destCameraFolder == null)
			{
				return;
			}
			object camFolderId = destCameraFolder.Id;
			Dictionary<IPhoto,IPhoto> srcDestMediaMap = new Dictionary<IPhoto, IPhoto>();
			foreach(IPhoto sourceMedia in sourcePhotoList )
			{
				if(rootTask.IsCanceled)
				{
					return;
				}
				// curItem is read by TransSinglePhoto and TransSingleVideo to record this item's
				// status.
				curItem = SubItems[CurrentIndex];
				curItem.Step = DetialStepStates.Start;
				switch(sourceMedia.MediaType)
				{
					case MediaType.Image:
					{
						IPhoto destMedia = TransSinglePhoto(sourceMedia, destCameraFolder);
						if(destMedia != null)	{
							srcDestMediaMap.Add(sourceMedia, destMedia);
							curItem.Step = DetialStepStates.Finish;
						}
						break;
					}
					case MediaType.Video:
						TransCameraVideo(sourceMedia);
						break;
					default:
						break;
				}
				ShowProgressStep(1);
			}

			// Second pass over the copied photos: find a source favorite that contains the photo,
			// then a destination favorite with the same title, compared without regard to case.
			foreach(KeyValuePair<IPhoto,IPhoto> entry in srcDestMediaMap)
			{
				if(rootTask.IsCanceled)
				{
					return;
				}
				IPhoto sourceMedia = entry.Key;
				IPhoto destMedia = entry.Value;
				object mediaId = destMedia.Id;
				IFavorite destFavorite = null;
				string destFavoriteTitle = string.Empty;
				// handle favorite
				if(sourcePhotoManager.Favorites != null)
				{
					foreach(IFavorite fav in sourcePhotoManager.Favorites)
					{
						foreach(IFavoriteItem favItem in fav.Items)
						{
							if(favItem.MediaId.Equals(sourceMedia.Id))
							{
								destFavoriteTitle = fav.Title;
								foreach(IFavorite destFav in destPhotoManager.Favorites)
								{
									if(string.Compare(fav.Title, destFav.Title, true) == 0)
									{
										destFavorite = destFav;
										break;
									}
								}
								break;
							}
						}
						if(destFavorite != null)
							break;
					}
				}
				
				// if source  photo not in any favorite file,goto default file
				bool defaultFolderNeedSave= false;
				// If no source favorite held the photo, falls back to the first non-camera source
				// folder that contains it. A photo in a folder titled Trips then joins a
				// destination favorite titled Trips.
				if(destFavorite == null && string.IsNullOrEmpty(destFavoriteTitle))
				{
					
					foreach(IPhotoFolder folder in sourcePhotoManager.Folders)
					{
						if(folder.Category == FolderCategory.Camera)
						continue;
						
						foreach(IPhoto photo in folder.Items)
						{
							if(photo.Id.Equals(sourceMedia.Id))
							{
								destFavoriteTitle = folder.Title;
								foreach(IFavorite fav in destPhotoManager.Favorites)
								{
									if(string.Compare(folder.Title, fav.Title, true) == 0)
									{
										destFavorite = fav;
										break;
									}
								}
								break;
							}
						}
						
						if(destFavorite != null)
						{
							break;
						}
					}
				}
				
				if(!defaultFolderNeedSave)
				{
					// A title was found but no destination favorite matches it, so a new one is
					// created under the camera folder id. The photo is then added by its
					// destination id.
					if(destFavorite == null && !string.IsNullOrEmpty(destFavoriteTitle))
					{
						//  for defaultFolder
						destFavorite = destPhotoManager.Favorites.Add(camFolderId,destFavoriteTitle);
					}
					if(destFavorite != null) {
						destFavorite.Items.Add(camFolderId, destMedia.Id);
					}
					
				}
			}
			// Saves the manager without waiting, then blocks while favorites are saved; both are
			// skipped if cancellation arrives after the last item.
			if(rootTask.IsCanceled == false) {
				destPhotoManager.Save(null, null);
				destPhotoManager.Favorites.Save(null, null).WaitDone();
			}
			
			StepState = StepStates.Finish;
		}
		/// <summary>
		/// Maps each source folder to a destination folder before copying its items, so the
		/// destination mirrors the source folder layout. Folders and items are visited in the same
		/// order Init used to build SubItems.
		/// </summary>
		void TransferPhotoToAndroid() {
			StepState = StepStates.Start;
			IPhotoManager source = sourceDevice.PhotoManager;
			IPhotoManager destin = destDevice.PhotoManager;
			string destSdcardPath = destDevice.StorageInfos.Card.RootPath;
			string sourceSdcardPath = sourceDevice.StorageInfos.Card.RootPath;
			bool isiOSHost = sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS;
			bool isAndroidHost = sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Android;
			foreach(IPhotoFolder folder in source.Folders) {

				IPhotoFolder destFolder = null;
				string folderTile;
				#region computer folder Path
				string folderPath;
				// For iOS sources, the folder title serves as the path. For other sources, a path
				// under the source card root is rebased onto the destination root: with roots /src
				// and /dst, /src/DCIM/X becomes PathCombile("/dst", "/DCIM/X"). Paths under
				// /storage/emulated fall back to the title.
				if(isiOSHost)
				{
					folderTile = folder.Title;
					folderPath = folder.Title;
				}
				else
				{
					folderTile = folder.Title;
					folderPath = folder.Path;
					if(folderPath != null && string.IsNullOrEmpty(sourceSdcardPath) == false && folderPath.StartsWith(sourceSdcardPath))
					{
						folderPath = TransferUtils.PathCombile( destSdcardPath, folderPath.Remove(0,sourceSdcardPath.Length) );
					}
					else if(folderPath != null && folderPath.StartsWith("/storage/emulated", StringComparison.CurrentCultureIgnoreCase))
					{
						folderPath = folder.Title;
					}
				}
				#endregion
				// handle camera folder transfer
				if(folder.Category == FolderCategory.Camera) {
					destFolder = destin.Folders.CameraFolder;
				}
				else  {
					destFolder = TransferUtils.IsPhotoFolderExist(destDevice, folderTile, folderPath);
				}
				
				// When no matching destination folder exists, one is added with the source
				// category; across different platforms, the title is used in place of the path.
				if (destFolder == null) {
					// handle common folder
					FolderCategory category = folder.Category;
					string tmpFolderPath = folderPath;
					if(sourceDevice.DeviceInfo.OSPlatform != destDevice.DeviceInfo.OSPlatform )
					{
						tmpFolderPath = folderTile;
					}
					destFolder = destin.Folders.Add( tmpFolderPath, category);
				}
				if(destFolder != null){
					// A newly added folder is saved before any items are put into it.
					if(destFolder.ItemState == DataItemState.Added) {
						curTask = destFolder.Save(null, null);
						// If saving a new folder fails, every item in that folder is marked failed
						// and progress advanced, then the next source folder is handled.
						if(curTask != null &&  curTask.WaitDone() == false) {
							foreach(IPhoto sourceMedia in folder.Items) {
								if(rootTask.IsCanceled){
					                return;
				                }
								if(sourceMedia == null)
									continue;
								curItem = SubItems[CurrentIndex];
								curItem.Step = DetialStepStates.Failed;
								ShowProgressStep(1);
							}
							curTask = null;
							continue;
						}
					}
					curTask = null;
					foreach(IMedia sourceMedia in folder.Items) {
						if(rootTask.IsCanceled){
			                return;
		                }
						if(sourceMedia == null)
							continue;
						curItem = SubItems[CurrentIndex];
						curItem.Step = DetialStepStates.Start;
						// Unlike the iOS path, this marks unknown media types as failed, and it
						// ignores the return value of TransSinglePhoto.
						switch(sourceMedia.MediaType) {
							case MediaType.Image:
								TransSinglePhoto(sourceMedia, destFolder);
								break;
							case MediaType.Video:
								TransCameraVideo(sourceMedia);
								break;
							default:
								curItem.Step = DetialStepStates.Failed;
								break;
						}
						ShowProgressStep(1);
					}
				}
			}
			StepState = StepStates.Finish;
		}

		// transfer video media from the photo list into the Camera dir
		void TransCameraVideo(IMedia sourceMedia)
		{
			// Without a destination video manager, this returns without touching curItem, so the
			// item keeps its Start step.
			if(destDevice.VideoManager == null)
			{
				return;
			}
			if(destDevice.VideoManager.SyncState != SyncState.Loaded)
			{
				curTask = destDevice.VideoManager.Load(null, null);
				curTask.WaitDone();
				curTask = null;
			}
			IVideoFolder destVideoCamFolder = destDevice.VideoManager.Folders.CameraFolder;
			// When no camera video folder exists, one is added at DCIM/Camera under the
			// destination card root; it is not saved here.
			if(destVideoCamFolder == null)
			{
				string attrPath = TransferUtils.PathCombile(destDevice.StorageInfos.Card.RootPath, "DCIM/Camera");
				FolderCategory cat = FolderCategory.Camera;
				destVideoCamFolder = destDevice.VideoManager.Folders.Add( attrPath, cat);
			}
			if(destVideoCamFolder != null)
			{
				TransSingleVideo(sourceMedia,destVideoCamFolder);
			}
		}

		/// <summary>
		/// Follows the same flow as TransSinglePhoto, but for the video library. For iOS sources,
		/// the name is built from Title and Extension. Unsupported extensions are swapped for the
		/// encoder's FormatExt, so clip.mov with mp4 becomes clip.mp4, and notSupported is passed
		/// on to TransferMedia.
		/// </summary>
		IMedia TransSingleVideo(IMedia sourceMedia, IVideoFolder destFolder)
		{
			if(sourceMedia != null && sourceMedia.Size ==0){
				Console.WriteLine(string.Format("Photo file({0}) size is zero.", sourceMedia.Path));
				curItem.FailToolTip = "INF_Transfer_Error_File";
				curItem.Step = DetialStepStates.Failed;
				return null;
			}
			bool isiOSHost = sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS;
			string srcRealFullName = System.IO.Path.GetFileName(sourceMedia.Path);
			string destDstName = srcRealFullName;
			if(isiOSHost)  {
				srcRealFullName = sourceMedia.Title +'.' + sourceMedia.Extension;
			}
			bool  notSupported = !TransferUtils.IsSupportFile(destDevice.VideoManager.SupportFileExtensions, srcRealFullName);

			if(notSupported){
				destDstName = System.IO.Path.ChangeExtension(srcRealFullName, destDevice.VideoManager.EncodeParams.FormatExt);
			}
			// Replace invalid char in path
			destDstName= TransferUtils.ReplaceFileNameInvliadChars( destDstName , '_');
			// Runs after invalid characters are replaced, so uniqueness is checked against the
			// final name.
			destDstName = TransferUtils.CheckDestMovieExistModifyFilename(destFolder, destDstName);

			IMedia dstMedia= destFolder.Items.Add(destDstName, sourceMedia.Category);
			if(dstMedia != null) {
				TransferMedia(sourceMedia, dstMedia, srcRealFullName, destDstName, destDevice.VideoManager, notSupported);
			}
			else
			{
				curItem.Step = DetialStepStates.Failed;
			}

			return dstMedia;
		}
	}
}
