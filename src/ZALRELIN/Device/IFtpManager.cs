/*
 * Starts and stops an FTP service on given command and data ports, each as a task, and reports
 * whether it has started.
 */
namespace ZALRELIN.Device
{
    public interface IFtpManager
    {
        bool IsStarted { get; }
        IAsyncTask Start(int cmdPort, int dataPort, SyncCompletedHandler completed);
        IAsyncTask Stop(SyncCompletedHandler completed);
    }
}
