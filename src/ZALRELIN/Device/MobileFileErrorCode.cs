/*
 * Error codes for file operations, with None as zero.
 */
namespace ZALRELIN.Device {
    public enum MobileFileErrorCode {
        None = 0,
        UnknownError = 1,
        NotEnoughSpace = 2,
        FileTooLarge = 3
    }
}
