namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// 文件资源值: a string value that names a file in the package (res/drawable-hdpi/icon.png)
    /// </summary>
    public class ResFileValue : ResScalarValue
    {
        private readonly string mPath;

        public ResFileValue(string path) : base(path)
        {
            mPath = path;
        }

        public string getPath()
        {
            return mPath;
        }
    }
}
