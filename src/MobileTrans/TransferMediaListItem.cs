/*
 * Copies one media item between two devices through a local cache file. TransferMedia downloads
 * the source into the cache, may convert that file, then uploads the result to the destination,
 * blocking on each task in turn. Progress from every task is routed through OnMediaProgress, which
 * scales it by the phase counters into one overall percentage. The upload's completion callback
 * runs on the main thread and sets curItem.Step, and TransferMedia reports success only if that
 * step ends as Finish.
 */
using System;
using System.ComponentModel;
using System.IO;

using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Configuration;
using ZALRELIN.Conversion;
using MonoMac.Foundation;
using MonoMac.AppKit;


namespace MobileTrans
{
	public class TransferMediaListItem:TransferListItem
	{
		protected TransferItem curItem;
		/// <summary>
		/// stepCount is the number of phases in the current transfer and currentStep how many have
		/// finished; TransferMedia resets both before each run.
		/// </summary>
		protected int stepCount;
		protected int currentStep;
		
		public TransferMediaListItem (int initialID,IMobileDevice srcDevice,IMobileDevice dstDevice,IRootTransferTask rootTask)
			: base (initialID,srcDevice,dstDevice,rootTask)
		{
			
		}

		protected bool TransferMedia(IMedia sourceMedia,IMedia destMedia,string sourcefileName,string destFileName,IMediaCapacitability destMediaMgr,bool needConvert)
		{
			// Returns before creating any file when the root task reports a device offline; a null
			// rootTask skips this check.
			if (null != rootTask && !rootTask.IsDevicesOnline) {
				Console.WriteLine ("sourceDevice or destDevice is removed...");
				PhoneTransferTrace.Log(string.Format("sourceDevice or destDevice is removed...")); 
				return false;
			}
			Stream stream = null;
			try {
				// One step is for the upload, one more if converting, and one for the cache
				// download added below, so stepCount ends up 2 or 3.
				currentStep = 0;
				stepCount = 1;
				if (needConvert) {
					stepCount++;
				}


				string cachefilePath = string.Empty;
				if(null == stream){
					stepCount++;
					cachefilePath = TransferUtils.GetCacheFile (rootTask.TransferCachePath, sourcefileName);
					stream = new FileStream (cachefilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
					curTask = sourceMedia.Read (stream, null, null);
					curTask.ProgressChanged += OnMediaProgress;
					// WaitDone blocks until the read finishes; a false result marks the item
					// Failed with a tooltip key and abandons the transfer.
					if (!curTask.WaitDone()) {
						curTask = null;
						Console.WriteLine (string.Format("Media download failed source: {0}, cacheFilePath: {1}",sourceMedia.Path,cachefilePath));
						curItem.Step = DetialStepStates.Failed;
						curItem.FailToolTip = "INF_Transfer_Error_File";
						return false;
					}
					currentStep++;
					// Rewinds the cache stream so an upload without conversion reads it from the
					// start.
					stream.Seek (0, SeekOrigin.Begin);
					curTask = null;
				}

				// The cache stream is closed so the converter works on the file by path;
				// afterwards the converter's output file is opened for upload and its name becomes
				// the destination title.
				if (needConvert && stream.CanRead ) {
					if(stream.CanRead)
						stream.Close();
					stream = null;
					curItem.Step = DetialStepStates.Converting;
					ConversionTaskItem conversionTask = StartConvertFile (sourceMedia,cachefilePath,destMediaMgr);
					curTask = conversionTask;
					curTask.ProgressChanged += OnMediaProgress;
					if (conversionTask.WaitDone()) {
						currentStep++;
						stream = File.OpenRead(conversionTask.OutputFileName);
						destMedia.Title = Path.GetFileName(conversionTask.OutputFileName);
					} else {
						curTask = null;
						curItem.Step = DetialStepStates.Failed;
						curItem.FailToolTip = conversionTask.StateText;
						return false;
					}
					curTask = null;
					conversionTask = null;
				}

				if (stream.CanRead) {
					curItem.Step = DetialStepStates.Uploading;
					// Only SafeUploadComplete sets Step to Finish, so the value returned at the
					// end depends on that callback having run.
					curTask = destMedia.Write (stream, OnUploadCompleted, null);
					curTask.ProgressChanged += OnMediaProgress; 
					((IMobileItemSync)destMedia).Save (null, null);
					curTask.WaitDone();
					currentStep++;
					curTask = null;
				} else {
					Console.WriteLine(string.Format("Media file(cacheFilePath{0}) upload to dest is invalidate.",cachefilePath));
					curItem.Step = DetialStepStates.Failed;
					curItem.FailToolTip = "INF_Transfer_Error_File";
				}
			} catch (Exception e) {
				// Any exception, including from file creation or conversion setup, marks the item
				// Failed with the exception message, and the finally block still disposes the open
				// stream.
				curItem.Step = DetialStepStates.Failed;
				curItem.FailToolTip = e.Message;
			} finally {
				if(null != stream) stream.Dispose();
			}

			return curItem.Step == DetialStepStates.Finish;
		}

		protected void OnMediaProgress(object sender,ProgressChangedEventArgs e)
		{
			// Example: with conversion stepCount is 3, so 50% during conversion (currentStep 1)
			// gives (100 + 50) / 3 = 50 overall.
			int pr = (currentStep * 100 + e.ProgressPercentage) / stepCount;
			base.OnSaveProgress(this,new ProgressChangedEventArgs(pr,curItem));
		}

		protected void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
		{
			// The completion callback is marshalled to the main thread before curItem is updated.
			InvokeOnMainThread (() => {
				SafeUploadComplete(sender,e);
			});
		}

		private void SafeUploadComplete( object sender, SyncCompletedEventArgs e)
		{
			switch (e.Result) {
				case SyncResult.Success:
				curItem.Step = DetialStepStates.Finish;
				break;
				case SyncResult.Cancelled:
				curItem.Step = DetialStepStates.Cancelled;
				break;
				default:
				curItem.Step = DetialStepStates.Failed;
				curItem.FailToolTip = e.ErrorText;
				Console.WriteLine("Media uploadComplete with error: " + e.ErrorText + " and error code: " + e.ErrorCode);
				break;
			}
		}

		/// <summary>
		/// Builds conversion settings from the destination's encode parameters, creates the
		/// configured output directory if needed, registers the task with TaskManager and starts
		/// it; the caller waits on the returned task.
		/// </summary>
		public static ConversionTaskItem StartConvertFile (IMedia sourceMedia, string cacheFileName, IMediaCapacitability targetMediaCapacita)
		{
			IEncodeParams param = targetMediaCapacita.EncodeParams;
			IConvertSettings convertSettings = new ConvertSettings(param);
			convertSettings.OutputLocation = ZalrelinConfig.AppConfig.Converter.OutputDir;
			if (!Directory.Exists(convertSettings.OutputLocation)) {
				Directory.CreateDirectory(convertSettings.OutputLocation);
			}
			ConversionTaskItem converTask = new ConversionTaskItem (sourceMedia.Title, cacheFileName, null, convertSettings);
			TaskManager.Instance.Tasks.Add (converTask);
			converTask.Start ();
			return converTask;
		}

	}
}
