/*
 * Applies UpdateDirectoryUserId to one path and reports success as a bool.
 */
namespace ZALRELIN.Device.Android
{
    public interface IUpdateDirectoryUserID
    {
        bool UpdateDirectoryUserId(string path);
    }
}
