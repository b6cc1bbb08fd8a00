using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using ZALRELIN.Device;

namespace ZALRELIN.Common
{
    public delegate void AsyncExecuteCompletedEventHandler(object sender, AsyncExecuteCompletedEventArgs e);

    /// <summary>
    /// Result is the whole output when the run completes, or one line for NewOutputLine.
    /// </summary>
    public class AsyncExecuteCompletedEventArgs : AsyncCompletedEventArgs
    {
        private string result;

        public AsyncExecuteCompletedEventArgs(string result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public string Result
        {
            get { return this.result; }
        }
    }

    /// <summary>
    /// Runs a program (adb) and collects what it writes on stdout and stderr, in the order the
    /// lines arrive. A synchronous task returns from Start when the program has exited and its
    /// output is read; an asynchronous one runs on the thread pool. Cancel kills the program.
    /// </summary>
    public class AsyncExecuteProcessTask : AsyncTask
    {
        /// <summary>
        /// How long, after the program exited, the run waits for the rest of its output.
        /// </summary>
        private const int OutputDrainTimeout = 3000;

        private AsyncExecuteCompletedEventHandler completed;
        private ProcessStartInfo startInfo;
        private Process process;
        private readonly StringBuilder output = new StringBuilder();
        private readonly ManualResetEvent stdoutDone = new ManualResetEvent(false);
        private readonly ManualResetEvent stderrDone = new ManualResetEvent(false);
        private int completedRaised;

        public event AsyncExecuteCompletedEventHandler NewOutputLine;

        public AsyncExecuteProcessTask(AsyncExecuteCompletedEventHandler completed, bool synchronous, object userState)
            : base(synchronous, userState)
        {
            this.completed = completed;
        }

        /// <summary>
        /// The output read so far; complete once the task has completed.
        /// </summary>
        public string ResultStr
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void Start(ProcessStartInfo startInfo)
        {
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = false;
            startInfo.CreateNoWindow = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            this.startInfo = startInfo;
            Start();
        }

        /// <summary>
        /// Waits until the program's output has been read to its end (or the time is up).
        /// </summary>
        public bool WaitResult(int millisecondsTimeout)
        {
            return WaitHandle.WaitAll(new WaitHandle[] { stdoutDone, stderrDone }, millisecondsTimeout);
        }

        protected override bool Work()
        {
            Process p = new Process();
            p.StartInfo = this.startInfo;
            p.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e) { OnData(e.Data, stdoutDone); };
            p.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e) { OnData(e.Data, stderrDone); };
            lock (output)
            {
                if (IsCancelled)
                    return false;
                p.Start();
                this.process = p;
            }
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            p.WaitForExit();
            WaitResult(OutputDrainTimeout);
            return !IsCancelled;
        }

        private void OnData(string line, ManualResetEvent done)
        {
            if (line == null)
            {
                done.Set();
                return;
            }
            lock (output)
            {
                output.Append(line).Append(Environment.NewLine);
            }
            AsyncExecuteCompletedEventHandler copy = NewOutputLine;
            if (copy != null)
                copy(this, new AsyncExecuteCompletedEventArgs(line, null, false, UserState));
        }

        public override void Cancel()
        {
            lock (output)
            {
                if (!IsCompleted && !IsCancelled)
                {
                    try
                    {
                        if (process != null && !process.HasExited)
                            process.Kill();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Kill process error: " + e.Message);
                    }
                }
            }
            base.Cancel();
        }

        /// <summary>
        /// Raises the completed event once, with the whole output.
        /// </summary>
        protected override void Complete(bool bSucceed)
        {
            base.Complete(bSucceed);
            if (Interlocked.Exchange(ref completedRaised, 1) == 0)
            {
                if (completed != null)
                    completed(this, new AsyncExecuteCompletedEventArgs(ResultStr, null, IsCancelled, UserState));
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && process != null)
            {
                process.Dispose();
                process = null;
            }
        }
    }
}
