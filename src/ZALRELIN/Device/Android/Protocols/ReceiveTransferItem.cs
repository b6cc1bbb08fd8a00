/*
 * Receives data from the device into a local stream. ReceiveTransferItem.OnWork opens a device
 * source stream through the overridable CreateSourceStream. ReceiveData then copies it into
 * destStream in 64 KB chunks, raising progress events, and the outcome sets State to Finished or
 * calls Failed. OnCompleted rewinds the destination to where writing began and closes it if this
 * item owns it. ReceiveFileTransferItem creates a local file as the destination and deletes it
 * when the item ends Failed or Cancelled. ReceiveThumbnailItem changes only the source, fetching a
 * media thumbnail instead of the file content.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

using System.Drawing;
using System.Drawing.Imaging;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    public class ReceiveTransferItem : TransferItem
    {
        protected string sourcePath;

        // Object represent source stream
        private DeviceFileStream sourceStream;

        // For remote file, destPath is local file path
        protected Stream destStream;
        /// <summary>
        /// Position of destStream when the item was built; OnCompleted seeks back here so the
        /// caller can read the received bytes from their start.
        /// </summary>
        private long destStreamStartPosition;
        /// <summary>
        /// When true, DisposeDestStream closes destStream; when false the caller keeps ownership
        /// and the stream is left open.
        /// </summary>
        private bool ownedDestStream;

        /// <summary>
        /// destStream may be null, as the file subclass passes and creates its own later; the start
        /// position is captured only when a stream is given, otherwise it stays 0.
        /// </summary>
        public ReceiveTransferItem(string sourcePath, Stream destStream, bool ownedDestStream)
        {
            this.sourcePath = sourcePath;
            this.destStream = destStream;

            this.ownedDestStream = ownedDestStream;
            if (destStream != null)
            {
                this.destStreamStartPosition = destStream.Position;
            }
        }

        public string SourcePath { get { return this.sourcePath; } }
        public Stream DestStream { get { return this.destStream; } }

        /// <summary>
        /// Only the managed dispose path releases the destination; the finalizer path leaves
        /// streams untouched.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeDestStream();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides marking the item cancelled, this closes the device stream OnWork is reading, if
        /// one is open; OnWork's catch blocks skip failure reporting once IsCancelled is set.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();

            if (this.sourceStream != null)
            {
                this.sourceStream.Close();
            }
        }

        /// <summary>
        /// The field is nulled before closing, so a second call finds nothing to do; exceptions
        /// from Close are swallowed so disposal and completion carry on.
        /// </summary>
        protected virtual void DisposeDestStream()
        {
            Stream s = this.destStream;

            if (s != null)
            {
                this.destStream = null;

                try
                {
                    if (this.ownedDestStream)
                    {
                        s.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Subclass could rewrite this method for thumbnail download
        internal virtual DeviceFileStream CreateSourceStream()
        {
            // Opens sourcePath on the device for sequential reading; subclasses replace this to
            // read something other than the file content.
            return DeviceFileStream.Create(
                Device, this.sourcePath, FileStreamAccess.Read,
                FileOptions.SequentialScan, 20000, null, null);
        }

        /// <summary>
        /// Returns early without calling Failed when already cancelled or when there is no command
        /// session, leaving State at Transing.
        /// </summary>
        protected override void OnWork(object args)
        {
            this.State = TransferState.Transing;

            Session session = CommandSession;
            if (Cancelled)
            {
                return;
            }

            if (session == null)
            {
                return;
            }

            try
            {
                // Kept in a field rather than a local so Cancel can close it while ReceiveData is
                // running.
                this.sourceStream = CreateSourceStream();

                if (this.ReceiveData(this.sourceStream))
                {
                    this.State = TransferState.Finished;
                }
                else
                {
                    Failed();
                }
            }
            catch (AndroidFileStreamException e)
            {
                if (!IsCancelled)
                {
                    // Device codes 21 and 22 map to item codes 2 and 3; any other code leaves
                    // errorCode as it was, while errorText always takes the message.
                    switch (e.ErrorCode)
                    {
                        case 21:
                            this.errorCode = 2;
                            break;
                        case 22:
                            this.errorCode = 3;
                            break;
                    }
                    this.errorText = e.Message;

                    Trace.WriteLine("[FileSession] " + this.errorText);
                    Failed();
                }
                // Errors after a cancel are not reported, so a cancelled item is not also marked
                // failed.
                return;
            }
            catch (Exception e)
            {
                if (!IsCancelled)
                {
                    this.errorText = e.Message;

                    Trace.WriteLine("[FileSession] " + this.errorText);
                    Failed();
                }
                return;
            }
            finally
            {
                // Runs on success, failure and cancel alike, so the device stream is always closed
                // and cleared.
                if (this.sourceStream != null)
                {
                    this.sourceStream.Close();
                }

                this.sourceStream = null;
            }
        }

        /// <summary>
        /// Copies from the source's current position to its end and returns true only when exactly
        /// that many bytes were written. An empty remainder skips the loop and returns true,
        /// because 0 equals 0.
        /// </summary>
        internal bool ReceiveData(DeviceFileStream srcStream)
        {
            if (!srcStream.CanRead)
            {
                return false;
            }

            Stopwatch sw = Stopwatch.StartNew();

            long bytesToCopy = srcStream.Length - srcStream.Position;
            long bytesCopied = 0;
            sw.Start();
            if (bytesToCopy > 0)
            {
                Trace.WriteLine("[FileSession] receive start!");
                byte[] buffer = new byte[64 * 1024];
                int readBytes = 0, lastProgressPercentage = 0;
                // Cancellation is checked before each read; stopping early leaves bytesCopied
                // short, so the method returns false.
                while (!IsCancelled && (readBytes = srcStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    this.destStream.Write(buffer, 0, readBytes);
                    bytesCopied += readBytes;

                    // The multiply happens in long, so large files don't overflow. Example: with
                    // 1,000,000 bytes, the first 65,536-byte chunk gives 6553600 / 1000000 = 6, so
                    // a 6% event fires. Events fire only when the whole percentage rises.
                    int progressPercentage = (int)((bytesCopied * 100) / bytesToCopy);
                    if (progressPercentage > lastProgressPercentage)
                    {
                        CancelableProgressChangedEventArgs cpc =
                            new CancelableProgressChangedEventArgs(progressPercentage, this);
                        OnProgressChanged(cpc);

                        lastProgressPercentage = progressPercentage;
                    }

                    // A final read that overshoots makes bytesCopied exceed bytesToCopy, so the
                    // result below is false.
                    if (bytesCopied >= bytesToCopy)
                    {
                        // Reading Out of bytes to copy range, break to avoid waiting for more data
                        break;
                    }
                }
            }

            sw.Stop();
            // Speed is in bytes per second and stays 0 when no time elapsed; the log divides it by
            // 1024 * 1024.
            double speed = 0.0f;
            double elapsedSeconds = sw.Elapsed.TotalSeconds;
            if (elapsedSeconds > 0.0f)
            {
                speed = bytesCopied / elapsedSeconds;
            }
            Trace.WriteLine(String.Format("[FileSession] received {0} bytes, speed {1:###.##} MB/S!",
                bytesCopied, speed / (1.0f * 1024 * 1024)));

            return (bytesCopied == bytesToCopy);
        }

        /// <summary>
        /// Forwards only cancelable progress args to OnProgressChanged; other
        /// ProgressChangedEventArgs are dropped.
        /// </summary>
        protected virtual void OnReceiveProgress(object sender, ProgressChangedEventArgs e)
        {
            if (e is CancelableProgressChangedEventArgs)
            {
                OnProgressChanged((CancelableProgressChangedEventArgs)e);
            }
        }

        /// <summary>
        /// The seek must come before DisposeDestStream, which nulls destStream; seek failures, such
        /// as on a closed or non-seekable stream, are ignored.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            // Seek to the start of operating section
            try
            {
                if (this.DestStream != null)
                {
                    this.DestStream.Seek(this.destStreamStartPosition, SeekOrigin.Begin);
                }
            }
            catch (Exception) { }

            // A caller-owned stream stays open, positioned at the start of the received data.
            if (this.ownedDestStream)
            {
                this.DisposeDestStream();
            }

            base.OnCompleted(e);
        }
    }

    /// <summary>
    /// Owns a FileStream it creates at destPath; if creation fails, the error is recorded and
    /// OnWork does nothing.
    /// </summary>
    public class ReceiveFileTransferItem : ReceiveTransferItem
    {
        private Exception destCreateError = null;
        protected string destPath;

        public ReceiveFileTransferItem(string sourcePath, string destPath)
            : base(sourcePath, null, true)
        {
            // FileMode.Create truncates an existing file; on failure destStream stays null and the
            // item fails at once.
            try
            {
                this.destStream = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.Read,
                    2097152, FileOptions.SequentialScan);
            }
            catch (Exception e)
            {
                this.destCreateError = e;
                this.errorText = e.Message;
                Failed();
            }

            this.destPath = destPath;
        }

        public string DestPath { get { return this.destPath; } }

        /// <summary>
        /// After the file is closed, a Failed or Cancelled state deletes it so no partial file
        /// remains; delete errors are only logged.
        /// </summary>
        protected override void DisposeDestStream()
        {
            base.DisposeDestStream();

            // Receive a file failed. Clean up partia file received.
            if (State == TransferState.Failed || State == TransferState.Cancelled)
            {
                try
                {
                    if (System.IO.File.Exists(this.destPath))
                    {
                        System.IO.File.Delete(this.destPath);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Delete Receivced file error:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Skips the transfer entirely when the destination file could not be created or the item
        /// has already failed.
        /// </summary>
        protected override void OnWork(object args)
        {
            if (this.destCreateError == null && State != TransferState.Failed)
            {
                base.OnWork(args);
            }
        }

        /// <summary>
        /// Closes the file first, so the base seek is skipped because destStream is null; the
        /// base's second DisposeDestStream call only repeats the partial-file check.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            DisposeDestStream();
            base.OnCompleted(e);
        }
    }

    /// <summary>
    /// The copy logic is inherited; only the device source stream differs.
    /// </summary>
    public class ReceiveThumbnailItem : ReceiveTransferItem
    {
        private int sourceFileId;
        private ThumbnailType thumbnailType;
        private Size thumbSize;

        public ReceiveThumbnailItem(int sourceFileId, string sourcePath,
            Stream destStream, bool ownedDestStream, ThumbnailType thumbnailType, Size thumbSize)
            : base(sourcePath, destStream, ownedDestStream)
        {
            this.sourceFileId = sourceFileId;
            this.thumbnailType = thumbnailType;
            this.thumbSize = thumbSize;
        }

        /// <summary>
        /// Requests a thumbnail stream by file id, thumbnail type and size, instead of opening the
        /// file's content.
        /// </summary>
        internal override DeviceFileStream CreateSourceStream()
        {
            return DeviceFileStream.GetMediaThumbnailStream(this.Device, this.sourcePath,
                this.sourceFileId, this.thumbnailType, this.thumbSize.Width, this.thumbSize.Height,
                20000);
        }
    }
}
