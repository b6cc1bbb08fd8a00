/*
 * Start-up outcome codes: Ok is 0, Error is 1, NotExist is 2.
 */
namespace ZALRELIN.Device.Android
{
    public enum StartUpResult
    {
        Error = 1,
        NotExist = 2,
        Ok = 0
    }
}
