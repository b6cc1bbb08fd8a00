/*
 * Reads single named entries from a ZIP archive, given as a file path or an open stream, by
 * scanning entries from the start of the stream with SharpZipLib's ZipInputStream. ContainsFile
 * and GetFileInput each rewind to position 0 before scanning, so the stream must be seekable, and
 * calls can come in any order. Names compare ignoring case under the current culture, and the
 * first matching entry wins. Entry contents are returned as an in-memory copy positioned at 0.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace ZALRELIN.Device.Android.Common.Apk.directory
{
    /// <summary>
    /// Zip格式的只读的包目录
    /// </summary>
    public class ZipRODirectory : IDisposable
    {
        /// <summary>
        /// zip文件
        /// </summary>
        private Stream zipStream;

        /// <summary>
        /// True when the stream was opened here from a file path, so Dispose closes it.
        /// </summary>
        private bool ownsStream;

        /// <summary>
        /// 构造实例
        /// </summary>
        /// <param name="zipFile">Zip文件</param>
        public ZipRODirectory(string zipFile)
        {
            zipStream = new FileStream(zipFile,
                            FileMode.Open, FileAccess.Read, FileShare.Read);
            ownsStream = true;
        }

        /// <summary>
        /// 构造实例
        /// </summary>
        /// <param name="zipStream">Zip文件流</param>
        public ZipRODirectory(Stream zipStream)
        {
            this.zipStream = zipStream;
        }

        /// <summary>
        /// 是否包含指定的文件
        /// </summary>
        /// <param name="path">文件路径,忽略大小写</param>
        /// <returns>包含返回true，反之false</returns>
        public bool ContainsFile(string path)
        {
            bool isContain = false;
            try
            {
                zipStream.Position = 0;
                ZipInputStream zipInputStream = new ZipInputStream(zipStream);
                // With IsStreamOwner false, the reader does not close the shared stream, so later
                // calls can rewind it and scan again.
                zipInputStream.IsStreamOwner = false;
                ZipEntry theEntry;
                while ((theEntry = zipInputStream.GetNextEntry()) != null)
                {
                    if (path.Equals(theEntry.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        isContain = true;
                        zipInputStream.CloseEntry();
                        break;
                    }
                }
            }
            catch
            {
                // Any read error, such as a stream that is not a ZIP, is reported as not
                // contained.
                isContain = false;
            }
            return isContain;
        }

        /// <summary>
        /// 获取包目录中指定文件的输入流
        /// </summary>
        /// <param name="path">文件路径,忽略大小写</param>
        /// <returns>如果存在文件存在，返回文件的输入流，反之返回null</returns>
        public MemoryStream GetFileInput(string path)
        {
            MemoryStream result = null;

            zipStream.Position = 0;
            ZipInputStream zipInputStream = new ZipInputStream(zipStream);
            zipInputStream.IsStreamOwner = false;
            ZipEntry theEntry;
            while ((theEntry = zipInputStream.GetNextEntry()) != null)
            {
                if (path.Equals(theEntry.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    result = new MemoryStream();
                    try
                    {
                        // The entry is copied in 2048-byte reads until Read returns 0; a read
                        // error ends the copy, and the bytes copied so far are returned.
                        byte[] b = new byte[2048];
                        long size = 0;
                        int len;
                        while ((len = zipInputStream.Read(b, 0, 2048)) > 0)
                        {
                            size += len;
                            result.Write(b, 0, len);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Rewinds the copy so the caller reads from its start.
                        result.Position = 0;
                        zipInputStream.CloseEntry();
                    }
                    break;
                }
            }
            // The outer stream is rewound after the scan; result stays null when no entry matched.
            zipStream.Position = 0;
            return result;
        }

        /// <summary>
        /// Closes the file opened from a path; a stream handed in stays open for its owner.
        /// </summary>
        public void Dispose()
        {
            if (ownsStream)
            {
                zipStream.Dispose();
            }
        }
    }
}
