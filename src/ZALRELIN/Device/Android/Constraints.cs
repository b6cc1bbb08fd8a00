/*
 * Numeric codes exchanged with the device layer: install and uninstall error codes, install
 * destinations and Android release codes. Both error enums give Default and Unknown the same value
 * 0, so the two names compare equal and either may be shown when 0 is formatted.
 */
using System;

namespace ZALRELIN.Device.Android
{
    public enum AndroidAppInstallErrorCode
    {
        AlreadyExists = 5,
        CanceledByUser = 4,
        Confirm = 1,
        CpuAbiIncompatible = 20,
        Default = 0,
        DeviceNotExists = 3,
        DeviceOffline = 2,
        DuplicatePackage = 9,
        Dexopt = 15,
        ConflictingProvider = 17,
        ContainerError = 22,
        FailedMissingFeature = 21,
        InconsistentCertificate = 26,
        InsufficientStorage = 8,
        InternalError = 25,
        InvalidApk = 6,
        InvalidInstallLocation = 23,
        InvalidUri = 7,
        MediaUnavailable = 24,
        MissingSharedLibrary = 13,
        ManifestMalformed = 27,
        NewerSdk = 18,
        NoSharedUser = 10,
        NoCertificates = 29,
        OlderSdk = 16,
        PermissionDenied = 30,
        ReplaceCouldntDelete = 14,
        SharedUserIncompatible = 12,
        TestOnly = 19,
        UnexpectedException = 28,
        UpdateIncompatible = 11,
        Unknown = 0,
    }

    public enum AndroidAppInstallMedia
    {
        /// <summary>
        /// Unknown is -1, so Auto, Memory and SD follow as 0, 1 and 2.
        /// </summary>
        Unknown = -1,
        Auto,
        Memory,
        SD
    }

    public enum AndroidAppUninstallErrorCode
    {
        Confirm = 2,
        DeviceNotExists = 4,
        DeviceOffline = 3,
        [Obsolete("Use Unknown instead.\n请使用Unknown代替")]
        Default = 0,
        SystemAppNoRoot = 5,
        SystemAppDeleteApkFailed = 6,
        RemountBlockFailed = 7,
        Unknown = 0
    }

    public enum AndroidVersionCode
    {
        /// <summary>
        /// Releases count up from Cupcake = 1 to KitKat = 9, with Unknown at 10 and the obsolete
        /// First at 0.
        /// </summary>
        Cupcake = 1,
        Donut,
        Eclair,
        Froyo,
        Gingerbread,
        Honeycomb,
        IceCreamSandwich,
        JellyBean,
        KitKat,
        Unknown,
        [Obsolete("请使用Cupcake代替")]
        First = 0
    }
}
