/*
 * Holds one storage area's medium, root path and space figures; Load replaces them all at once,
 * and the properties only read them.
 */
namespace ZALRELIN.Device.Android
{
    using AndroidApps;
    using System;

    public class StorageSpaceInfo : IStorageSpaceInfo
    {
        private long total;
        private long available;
        private long used;
        private string rootPath;
        private StorageMedium storeMedium;

        /// <summary>
        /// Negative inputs are clamped to 0, and Used is derived, so a total of 100 with 30
        /// available gives 70.
        /// </summary>
        public void Load(StorageMedium storeMedium, long total, long available, string rootPath)
        {
            this.storeMedium = storeMedium;
            this.total = Math.Max(0L, total);
            this.available = Math.Max(0L, available);
            this.used = this.total - this.available;
            this.rootPath = rootPath;
        }

        public long Total =>
            this.total;

        public long Available =>
            this.available;

        public long Used =>
            this.used;

        public StorageMedium StoreMedium =>
            this.storeMedium;

        public string RootPath =>
            this.rootPath;
    }
}
