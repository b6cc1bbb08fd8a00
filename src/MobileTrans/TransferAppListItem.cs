/*
 * Copies user-installed apps from the source device to the destination. Init builds one sub-item
 * per non-system source app, leaving out the package named by MobileGoPackageName, and adjusts
 * needSpace by their sizes. Transfer can first delete the destination's own user apps, then reads
 * each package into the transfer cache and installs it on the destination. Install results come
 * back through OnAppInstallComplete, which updates the item's step on the main thread. That
 * handler sets the reInstall and cancelAllTask fields, which steer the retry loop in Transfer and
 * whether later items are skipped.
 */
using System;
using System.ComponentModel;
using System.IO;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MobileTrans.UI;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using A;

namespace MobileTrans
{
	public class TransferAppListItem : TransferMediaListItem
	{
		/// <summary>
		/// Package left out of both the transfer list and the destination cleanup; Init replaces
		/// this default with the source daemon manager's package name when that manager exists.
		/// </summary>
		string MobileGoPackageName = "com.syromex.mobilego";
		/// <summary>
		/// Set only by SafeOnInstallComplete when the user accepts the permission prompt, and reset
		/// before each install attempt, so it makes Transfer retry the current app.
		/// </summary>
		private bool reInstall = false;
		/// <summary>
		/// Set when the user declines the permission prompt; from then on every remaining sub-item
		/// is marked Cancelled without being read or installed.
		/// </summary>
		private bool cancelAllTask = false;

		public TransferAppListItem(int initialID, ZALRELIN.Device.IMobileDevice srcDevice, ZALRELIN.Device.IMobileDevice dstDevice, 
			IRootTransferTask rootTask)
			:base(initialID, srcDevice, dstDevice, rootTask)
		{
			base.listType = TransferContent.kTransferContent_Application;
		}
		
		protected override void Init()
		{
			GroupName = "Apps";
			int nTotalCount = 0;
			// Sub-item IDs follow the group ID, so a group ID of 100 gives its apps 101, 102 and
			// so on.
			int nSubItemID = groupID + 1;
			
			if (sourceDevice.DaemonManager != null)
				MobileGoPackageName = sourceDevice.DaemonManager.PackageName;
			if (sourceDevice.AppManager != null)
			{
				foreach (IDeviceAppItem app in sourceDevice.AppManager.Applications)
				{
					// The package comparison ignores case, so the excluded package is skipped
					// whatever its capitalisation on the device.
					if (!app.IsSystem && !string.Equals(app.PackageName, MobileGoPackageName, StringComparison.CurrentCultureIgnoreCase))
					{
						var item = new TransferItem(nSubItemID, app.DisplayName,groupID, app);
						// needSpace is a running total: for source apps of 30 and 20 bytes it
						// grows by 50.
						needSpace += app.Size;
						SubItems.Add(item);
						nTotalCount++;
						nSubItemID++;
					}
				}
			}
			
			TotalCount = nTotalCount;
			
			long needReduce = 0;
			// When the destination will be cleaned first, the apps Transfer deletes free space, so
			// their sizes are subtracted from what is needed.
			if (rootTask.CleanBeforeTransfer)
			{
				var apps = destDevice.AppManager.Applications;
				for (int i=apps.Count-1; i>=0; i--)
				{
					var app = apps[i];
					if (!app.IsSystem && !string.Equals(app.PackageName, MobileGoPackageName, StringComparison.CurrentCultureIgnoreCase))
						needReduce += app.Size;
				}
			}
			// Continuing the example, 15 bytes of deletable destination apps leave a net increase
			// of 35 bytes in needSpace.
			needSpace -= needReduce;
		}
		
		int ShowAllowUnMarketMessageBox()
		{
			int nRet = 0;
			// The alert runs on the main thread, and the closure writes its result into nRet,
			// which is returned after InvokeOnMainThread comes back.
			InvokeOnMainThread(() => {
				var transface = rootTask.TransferUI;
				NSAlert box = transface.CommonAlert(TransferAlertID.kTransferAlertID_AllowUnmarketInstall); 
				nRet = box.RunModal();
			});
			return nRet;
		}
		
		int ShowAllowInstallMessageBox(string appName)
		{
			int nRet = 0;
			InvokeOnMainThread(() => {
				var transface = rootTask.TransferUI;
				NSAlert box = transface.CommonAlertWithString(TransferAlertID.kTransferAlertID_AllowReinstallApplication, appName);
				nRet = box.RunModal();
			});
			return nRet;
		}
		
		public override bool Transfer()
		{
			// The destination app list must be loaded before it can be cleaned or installed into,
			// so that load comes first.
			StepState = StepStates.Loading;
			if (destDevice.AppManager.Applications.SyncState != SyncState.Loaded)
			{
				PhoneTransferTrace.Log("[PT]  destDevice.Applications.Load");
				curTask = destDevice.AppManager.Applications.Load(null, null);
				curTask.WaitDone();
				curTask = null;
			}
			
			if (rootTask.CleanBeforeTransfer)
			{
				var apps = destDevice.AppManager.Applications;
				// Apps are deleted from the end of the list, which keeps the earlier indices valid
				// if saving a deletion removes the entry.
				for (int i=apps.Count-1; i>=0; i--)
				{
					var app = apps[i];
					if (!app.IsSystem && !string.Equals(app.PackageName, MobileGoPackageName, StringComparison.CurrentCultureIgnoreCase))
					{
						app.Delete();
						curTask = app.Save(null, null);
						curTask.WaitDone();
						curTask = null;
					}
				}
			}
			
			StepState = StepStates.Loaded;
			string rootDir = rootTask.TransferCachePath;
			StepState = StepStates.Start;
			foreach (TransferItem item in SubItems)
			{
			    if (rootTask.IsCanceled)
			        return false;
			
			    curItem = item;
			    if (!cancelAllTask)
			    {
			        curItem.Step = DetialStepStates.Start;
			        // Each app has two steps, reading the package and installing it, which
			        // currentStep counts from 0 to 2.
			        stepCount = 2;
			        currentStep = 0;
					
			        var app = (IDeviceAppItem)curItem.TransferObject;
			        string srcFileName = Path.GetFileName(app.Path);
			        // The package is copied into the transfer cache under its own file name and
			        // installed from there.
			        string newFilePath = TransferUtils.GetCacheFile(rootDir, srcFileName);
			        curTask = app.Read(newFilePath, null, null);
			        curTask.ProgressChanged += OnMediaProgress;
			        if (curTask.WaitDone())
			        {
			            currentStep++;
			            curTask = null;
						
			            // This loop runs again only when an install fails and the completion
			            // handler has set reInstall. A success, a missing task, or a failure the
			            // user did not accept all end it.
			            while (true)
			            {
			                reInstall = false;
			                var sApp = destDevice.AppManager.Applications.Install(newFilePath, AppInstallMedia.SD, true, OnAppInstallComplete, null, out curTask);
			                if (sApp != null && curTask != null)
			                {
			                    curTask.ProgressChanged += OnMediaProgress;
			                    if (curTask.WaitDone())
			                    {
			                        curTask = null;
			                        break;
			                    }
			                    curTask = null;
			                    if (reInstall)
			                        continue;
			                }
			                break;
			            }
			            currentStep++;
			        }
			        curTask = null;
			    }
			    else
			    {
			        curItem.Step = DetialStepStates.Cancelled;
			    }
			    // The overall progress advances by one per app, whether it was installed, failed
			    // or was cancelled.
			    ShowProgressStep(1);
			}
			StepState = StepStates.Finish;
			
			return true;
		}

		void OnAppInstallComplete(object sender, SyncCompletedEventArgs e)
		{
			// Install results are handled on the main thread because handling a failure can show a
			// modal alert.
			InvokeOnMainThread(()=>SafeOnInstallComplete(sender, e));
		}

		void SafeOnInstallComplete(object sender, SyncCompletedEventArgs e)
		{
			switch (e.Result)
			{
			    case SyncResult.Success:
			        curItem.Step = DetialStepStates.Finish;
			        break;
			    case SyncResult.Cancelled:
			        curItem.Step = DetialStepStates.Cancelled;
			        break;
			    case SyncResult.Failed:
			        curItem.Step = DetialStepStates.Failed;
			        curItem.FailToolTip = AndroidAppInstallFailDetail(e.ErrorCode, e.ErrorText);
			        // The permission prompt is shown only for an Android destination reporting
			        // PermissionDenied; an answer other than 1 cancels all further apps.
			        if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android && e.ErrorCode == (int)AndroidAppInstallErrorCode.PermissionDenied)
			        {
			            string appName = string.Empty;
			            if (curItem != null)
			                appName = curItem.ItemCaption;
			            reInstall = ShowAllowInstallMessageBox(appName) == 1;
			            cancelAllTask = !reInstall;
			        }
			        break;
			}
		}

		/// <summary>
		/// Turns an Android install error code into a string key for the failure tooltip; for
		/// example, InsufficientStorage gives "Failed_No_Space".
		/// </summary>
		public static string AndroidAppInstallFailDetail(int errorCode, string errorText)
		{
			string newCode = string.Empty;
			switch ((AndroidAppInstallErrorCode)errorCode)
			{
			    case AndroidAppInstallErrorCode.InsufficientStorage:
			        newCode = "Failed_No_Space";
			        break;
			    case AndroidAppInstallErrorCode.MissingSharedLibrary:
			        newCode = "Failed_Miss_Component";
			        break;
			    case AndroidAppInstallErrorCode.ContainerError:
			        newCode = "Failed_Container_Error";
			        break;
			    case AndroidAppInstallErrorCode.OlderSdk:
			        newCode = "Failed_Older_Sdk";
			        break;
			    case AndroidAppInstallErrorCode.SharedUserIncompatible:
			        newCode = "Failed_Shared_User_Incompatible";
			        break;
			    case AndroidAppInstallErrorCode.UpdateIncompatible:
			        newCode = "Failed_Update_Incompatible";
			        break;
			    case AndroidAppInstallErrorCode.Dexopt:
			        newCode = "Failed_Dexopt";
			        break;
			    case AndroidAppInstallErrorCode.AlreadyExists:
			        newCode = "Failed_Already_Exists";
			        break;
			    case AndroidAppInstallErrorCode.ConflictingProvider:
			        newCode = "Failed_Conflicting_Provider";
			        break;
			    case AndroidAppInstallErrorCode.InconsistentCertificate:
			        newCode = "Failed_Inconsistent_Certificates";
			        break;
			    case AndroidAppInstallErrorCode.ManifestMalformed:
			        newCode = "Failed_Manifest_Malformed";
			        break;
			    case AndroidAppInstallErrorCode.UnexpectedException:
			        newCode = "Failed_Unexpected_Exception";
			        break;
			    case AndroidAppInstallErrorCode.NoCertificates:
			        newCode = "Failed_No_Certificates";
			        break;
			    case AndroidAppInstallErrorCode.InvalidApk:
			        newCode = "install_failed_invalid_apk";
			        break;
			    case AndroidAppInstallErrorCode.InvalidUri:
			        newCode = "install_failed_media_unavailable";
			        break;
			    default:
			        // Any code not listed here passes the device's own error text through
			        // unchanged.
			        newCode = errorText;
			        break;
			}
			return newCode;
		}
	}
}
