/*
 * Sends a local stream to a path on the device. SendTransferItem.OnWork opens a device output
 * stream sized to the source's remaining length. copyStream writes the data in 64 KB chunks,
 * raising progress events that a handler may cancel, and the result sets Finished or calls Failed;
 * the device stream is closed in every case. After a Finished send, SendMediaTransferItem asks the
 * device to media-scan the file, and SendAppTransferItem asks it to install the package; each
 * waits for its request to finish. ContactIconSendTransferItem adds no behavior of its own.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    public class SendTransferItem : TransferItem
    {
        private Stream sourceStream;
        private string destPath;
        private DeviceFileStream destStream;
        /// <summary>
        /// When true, Dispose closes sourceStream; otherwise the caller keeps it open.
        /// </summary>
        private bool ownedSourceStream;

        /// <summary>
        /// Bytes remaining from the source's position at construction; CreateOutputStream passes
        /// this to the device when creating the file.
        /// </summary>
        private long sourceLength;
        /// <summary>
        /// Bytes written so far in the current copy; copyStream resets it to 0 each time it runs.
        /// </summary>
        private long sourcePosition;

        public SendTransferItem(Stream sourceStream, string destPath, bool ownedSourceStream)
        {
            this.sourceStream = sourceStream;
            this.destPath = destPath;
            this.ownedSourceStream = ownedSourceStream;

            // Reads Length and Position here, so a null source throws in the constructor, as does
            // one that does not support them.
            this.sourceLength = sourceStream.Length - sourceStream.Position;
        }

        public Stream SourceStream { get { return this.sourceStream; } }
        public string DestPath { get { return this.destPath; } }
        public long SourceLength { get { return this.sourceLength; } }

        /// <summary>
        /// The field is nulled before closing, so repeated disposal is harmless; the stream is
        /// closed only if this item owns it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.sourceStream != null)
            {
                Stream stream = this.sourceStream;
                this.sourceStream = null;

                if (this.ownedSourceStream)
                {
                    stream.Close();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The copy loop never checks for cancellation itself; after this close, its next Write
        /// goes to the closed device stream.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();

            if (this.destStream != null)
            {
                this.destStream.Close();
            }
        }

        /// <summary>
        /// Returns false for a null or non-writable destination. Otherwise it copies the source's
        /// remaining bytes and returns true only if exactly that many were written. An empty source
        /// writes nothing, skips SetLength and returns true.
        /// </summary>
        private bool copyStream(DeviceFileStream destStream) 
        {
            if (destStream == null)
            {
                return false;
            }

            if (!destStream.CanWrite)
            {
                return false;
            }

            Stopwatch sw = Stopwatch.StartNew();

            // Recomputed from the current position, so it equals sourceLength only if the stream
            // has not moved since construction.
            long bytesToCopy = this.sourceStream.Length - this.sourceStream.Position;

            this.sourcePosition = 0;

            if (bytesToCopy > 0)
            {
                Trace.WriteLine("[FileSession] transfer start!");

                // Sizes the device file to the expected byte count before any data is written.
                destStream.SetLength(bytesToCopy);
                byte[] buffer = new byte[64 * 1024];
                int readBytes = 0, progressPercentage = 0;
                int lastProgressPercentage = 0;
                while ((readBytes = this.sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destStream.Write(buffer, 0, readBytes);
                    this.sourcePosition += readBytes;

                    // Example: for 200,000 bytes, the writes reach 65,536, 131,072, 196,608 and
                    // 200,000 bytes. These give 32, 65, 98 and 100 by integer division, so four
                    // progress events fire.
                    progressPercentage = (int)((this.sourcePosition * 100) / bytesToCopy);

                    if (progressPercentage > lastProgressPercentage)
                    {
                        CancelableProgressChangedEventArgs cpc = 
                            new CancelableProgressChangedEventArgs(progressPercentage, this);
                        OnProgressChanged(cpc);

                        // A progress handler can set Cancel on the args to stop the transfer
                        // through Cancel.
                        if (cpc.Cancel)
                        {
                            Cancel();
                        }

                        lastProgressPercentage = progressPercentage;
                    }
                }

                sw.Stop();
                double speed = 0.0f;
                double elapsedSeconds = sw.Elapsed.TotalSeconds;
                if (elapsedSeconds > 0.0f)
                {
                    speed = this.sourcePosition / elapsedSeconds;
                }
                Trace.WriteLine(string.Format("[FileSession] transfered {0} bytes, speed {1:###.##} MB/S!",
                    sourcePosition, speed / (1.0f * 1024 * 1024)));
            }

            // If the source yields more than expected, sourcePosition exceeds bytesToCopy and the
            // send counts as failed.
            return (this.sourcePosition == bytesToCopy);
        }

        /// <summary>
        /// Forwards only cancelable progress args; other ProgressChangedEventArgs are ignored.
        /// </summary>
        protected virtual void OnSendProgress(object sender, ProgressChangedEventArgs e)
        {
            if (e is CancelableProgressChangedEventArgs)
            {
                OnProgressChanged((CancelableProgressChangedEventArgs)e);
            }
        }

        /// <summary>
        /// Creates the file at destPath on the device, announcing sourceLength; subclasses may
        /// override to target a different output.
        /// </summary>
        internal virtual DeviceFileStream CreateOutputStream()
        {
            return DeviceFileStream.Create(
                Device, this.destPath, FileStreamMode.create, FileOptions.SequentialScan,
                this.sourceLength, 20000, null, null);
        }

        /// <summary>
        /// Returns early without Failed when already cancelled or there is no command session,
        /// leaving State at Transing.
        /// </summary>
        protected override void OnWork(object args)
        {
            this.State = TransferState.Transing;

            Session session = this.CommandSession;
            if (this.Cancelled)
            {
                return;
            }

            if (session == null)
            {
                return;
            }

            try
            {
                // Held in a field so Cancel can close it during copyStream.
                this.destStream = CreateOutputStream();

                if (this.copyStream(this.destStream))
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
                    // Device codes 21 and 22 become item codes 2 and 3; other codes leave
                    // errorCode unchanged, but errorText is always set.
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
                // Always closes and clears the device stream, whichever way the copy ended.
                if (this.destStream != null)
                {
                    this.destStream.Close();
                }

                this.destStream = null;
            }
        }
    }

    /// <summary>
    /// After a successful send, asks the device to scan the sent file as media and exposes the
    /// parsed reply as ScanResult.
    /// </summary>
    public class SendMediaTransferItem : SendTransferItem
    {
        private MediaScanResponse scanResult;

        private IAsyncTask scanDoneTask = null;

        public SendMediaTransferItem(Stream sourceStream, string destPath, bool ownedSourceStream)
            : base(sourceStream, destPath, ownedSourceStream)
        {
        }

        public MediaScanResponse ScanResult { get { return this.scanResult; } }

        /// <summary>
        /// Cancels a pending scan request before the base cancel.
        /// </summary>
        public override void Cancel()
        {
            if (this.scanDoneTask != null)
            {
                this.scanDoneTask.Cancel();
            }

            base.Cancel();
        }

        /// <summary>
        /// The scan runs only when the send ended Finished; a failed or cancelled send skips it.
        /// </summary>
        protected override void OnWork(object args)
        {
            base.OnWork(args);

            // Scan Media file after file sending
            if (State == TransferState.Finished)
            {
                // A parsed response keeps the item Finished, while an unparsable response, an
                // error or a timeout call Failed. An error also copies the device's code and text.
                // A cancelled reply calls SendTransferItem.Cancel directly, skipping this class's
                // override.
                this.scanDoneTask = MediaRequests.MediaScanner(
                    CommandSession, DestPath,
                    (alias, e) =>
                    {
                        this.scanDoneTask = null;

                        switch (e.State)
                        {
                            case IQResponseType.response:
                                this.scanResult = e.GetResponse<MediaScanResponse>();
                                if (this.scanResult == null)
                                {
                                    // Response resolve failed. unknown device
                                    Failed();
                                }
                                break;
                            case IQResponseType.cancelled:
                                // User cancelled
                                base.Cancel();
                                break;
                            case IQResponseType.error:
                                // Device side error
                                this.errorCode = e.ErrorCode;
                                this.errorText = e.ErrorText;
                                Failed();
                                break;
                            case IQResponseType.timeout:
                                // No response!
                                Failed();
                                break;
                        }
                    },
                    null
                    );

                // If WaitDone reports the scan unfinished within its limit, the item fails even
                // though the file was sent.
                if (!this.scanDoneTask.WaitDone(20000))
                {
                    Failed();
                }
                // Cleared so a later Cancel does not act on a request that has already ended.
                this.scanDoneTask = null;
            }
        }
    }

    /// <summary>
    /// After a successful send, asks the device to install the sent package at installLocation and
    /// exposes the reply as InstallResult.
    /// </summary>
    public class SendAppTransferItem : SendTransferItem
    {
        private InstallAppResponse installResult;
        private AppInstallMedia installLocation;
        private IAsyncTask installDoneTask = null;

        public SendAppTransferItem(Stream sourceStream, string destPath, AppInstallMedia instalLocation, bool ownedSourceStream)
            : base(sourceStream, destPath, ownedSourceStream)
        {
            this.installLocation = instalLocation;
        }

        public InstallAppResponse InstallResult { get { return this.installResult; } }

        public override void Cancel()
        {
            if (this.installDoneTask != null)
            {
                this.installDoneTask.Cancel();
            }

            base.Cancel();
        }

        protected override void OnWork(object args)
        {
            base.OnWork(args);

            // Install the app after file sending
            if (State == TransferState.Finished)
            {
                // Pauses half a second between the finished send and the install request.
                System.Threading.Thread.Sleep(500);

                // Only response and error are handled; any other outcome leaves installResult null
                // and State unchanged.
                this.installDoneTask = AppOperator.InstallApp(
                    CommandSession, DestPath, this.installLocation,
                    (alias, e) =>
                    {
                        switch (e.State)
                        {
                            case IQResponseType.response:
                                this.installResult = e.GetResponse<InstallAppResponse>();
                                break;
                            case IQResponseType.error:
                                this.errorCode = e.ErrorCode;
                                this.errorText = e.ErrorText;
                                Failed();
                                break;
                        }
                    }, null, null);

                // The return value is ignored, so unlike the media scan no wait result leads to
                // Failed; installDoneTask is also not cleared afterwards.
                this.installDoneTask.WaitDone(-1);
            } 
        }
    }

    /// <summary>
    /// Behaves exactly like SendTransferItem; only the type differs.
    /// </summary>
    public class ContactIconSendTransferItem : SendTransferItem
    {
        public ContactIconSendTransferItem(Stream sourceStream, string destPath, bool ownedSourceStream)
            : base(sourceStream, destPath, ownedSourceStream)
        {
        }
    }
}
