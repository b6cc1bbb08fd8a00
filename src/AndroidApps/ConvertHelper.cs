/*
 * Static conversions shared by the Android sync code: Unix timestamps to and from DateTime,
 * duration strings of the form P<n>S or P<n>D, and width*height size strings. It also handles
 * slash-separated device paths, aspect-fitted rectangles and image downscaling, and maps protocol
 * states to sync results and media actions. ResizeImage relies on FitRectangle to compute its
 * target size. ParseDuration and ParseSize return Zero or Empty instead of throwing on bad input.
 */
namespace AndroidApps
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal static class ConvertHelper
    {
        /// <summary>
        /// Built without a DateTimeKind, so it carries Unspecified; inputs are converted to UTC
        /// before being measured against it.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Uppercases only a lowercase first character, so "music" becomes "Music"; null, empty or
        /// already uppercase values come back unchanged.
        /// </summary>
        public static string CapitalizeFirst(string value)
        {
            if (!string.IsNullOrEmpty(value) && char.IsLower(value[0]))
            {
                StringBuilder builder = new StringBuilder(value) {
                    [0] = char.ToUpper(value[0])
                };
                return builder.ToString();
            }
            return value;
        }

        /// <summary>
        /// DateTime.MinValue maps to 0. Other values are converted to UTC first, so a local time is
        /// shifted by the machine's offset before the epoch is subtracted.
        /// </summary>
        public static long ToUnixMilliseconds(DateTime time)
        {
            if (time != DateTime.MinValue)
            {
                time = time.ToUniversalTime();
                DateTime epoch = UnixEpoch;
                return (long) time.Subtract(epoch).TotalMilliseconds;
            }
            return 0L;
        }

        public static DateTime FromUnixSeconds(double timestamp)
        {
            if (timestamp != 0.0)
            {
                // Values up to 9,999,999,999 are taken as seconds and scaled to milliseconds, and
                // larger ones are taken as milliseconds already. For example, 1700000000 becomes
                // 1700000000000 ms after the epoch. Zero maps to MinValue, and the result is local
                // time.
                if (timestamp <= 9.999999999E+09)
                {
                    timestamp *= 1000.0;
                }
                DateTime epoch = UnixEpoch;
                return epoch.AddMilliseconds(timestamp).ToLocalTime();
            }
            return DateTime.MinValue;
        }

        public static DateTime FromUnixTimestamp(long timestamp)
        {
            if (timestamp == 0L)
            {
                return DateTime.MinValue;
            }
            try
            {
                // Larger values are taken as milliseconds and reduced to whole seconds, dropping
                // the fraction: 1700000000123 becomes 1700000000.
                if (timestamp > 9999999999L)
                {
                    timestamp /= 1000L;
                }
                DateTime epoch = UnixEpoch;
                return epoch.AddSeconds((double) timestamp).ToLocalTime();
            }
            catch (ArgumentOutOfRangeException)
            {
                // Reached if AddSeconds goes out of range; the value is retried as milliseconds,
                // and an out-of-range result here propagates to the caller.
                return UnixEpoch.AddMilliseconds((double) timestamp).ToLocalTime();
            }
        }

        /// <summary>
        /// Same arithmetic as ToUnixMilliseconds: MinValue gives 0, and other values go to UTC and
        /// then to milliseconds since the epoch.
        /// </summary>
        public static long ToUnixTimestampMs(DateTime value)
        {
            if (value != DateTime.MinValue)
            {
                value = value.ToUniversalTime();
                DateTime epoch = UnixEpoch;
                return (long) value.Subtract(epoch).TotalMilliseconds;
            }
            return 0L;
        }

        /// <summary>
        /// Accepts P, an integer and a trailing S or D, so "P90S" is 90 seconds and "P2D" is two
        /// days. Anything else, including a non-integer number, yields TimeSpan.Zero.
        /// </summary>
        public static TimeSpan ParseDuration(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value) && (value.Length > 2) && (value[0] == 'P'))
                {
                    char unit = value[value.Length - 1];
                    switch (unit)
                    {
                        case 'S':
                            return TimeSpan.FromSeconds((double) int.Parse(value.Substring(1, value.Length - 2)));

                        case 'D':
                            return TimeSpan.FromDays((double) int.Parse(value.Substring(1, value.Length - 2)));
                    }
                }
            }
            catch (Exception)
            {
            }
            return TimeSpan.Zero;
        }

        public static string FormatDuration(TimeSpan duration)
        {
            // Zero, MinValue and MaxValue give null rather than a string.
            if ((duration == TimeSpan.Zero) || ((duration == TimeSpan.MinValue) || (duration == TimeSpan.MaxValue)))
            {
                return null;
            }
            // A day or more is written in whole days with truncation, so 36 hours becomes "P1D";
            // shorter spans use TotalSeconds, which keeps any fraction.
            if (duration.TotalDays >= 1.0)
            {
                return $"P{(int) duration.TotalDays}D";
            }
            return $"P{duration.TotalSeconds}S";
        }

        /// <summary>
        /// Uses '*' as separator, which ParseSize accepts along with x and X.
        /// </summary>
        public static string FormatSize(Size size) =>
            $"{size.Width}*{size.Height}";

        public static Size ParseSize(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // "480x800" gives 480 by 800. Parts beyond the second are ignored, and unparsable
                // numbers give Size.Empty.
                string[] parts = value.Split(new char[] { '*', 'x', 'X' });
                if (parts.Length >= 2)
                {
                    try
                    {
                        return new Size(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return Size.Empty;
        }

        public static string GetParentPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // "/a/b" gives "/a". A path whose only slash is at the start, such as "/a", or one
                // with no slash gives an empty string rather than "/".
                int index = path.LastIndexOf('/');
                if (index > 0)
                {
                    return path.Substring(0, index);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins with one slash when neither side has one, and concatenates as is when either side
        /// already does. An empty path returns name, and an empty name returns path.
        /// </summary>
        public static string CombinePath(string path, string name)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (string.IsNullOrEmpty(name))
                {
                    return path;
                }
                if ((path[path.Length - 1] != '/') && (name[0] != '/'))
                {
                    return (path + "/" + name);
                }
                return (path + name);
            }
            return name;
        }

        /// <summary>
        /// Places a width by height box inside bounds. It scales when stretch is set, or when
        /// keepRatio is set and the box exceeds bounds in either direction; otherwise the size is
        /// kept even if larger than bounds.
        /// </summary>
        public static Rectangle FitRectangle(Rectangle bounds, int width, int height, bool stretch, bool keepRatio, bool center)
        {
            int fitWidth = width;
            int fitHeight = height;
            int boundsWidth = bounds.Width;
            int boundsHeight = bounds.Height;
            bool tooLarge = (keepRatio && ((fitWidth > boundsWidth) || (fitHeight > boundsHeight))) ? true : false;
            if (stretch || tooLarge)
            {
                // Fits the longer side to bounds, then shrinks both sides if the other one
                // overflows. For example, 400x200 into 100x100 gives ratio 2 and 100x50, placed 25
                // down when centered.
                if ((keepRatio && (fitWidth > 0)) && (fitHeight > 0))
                {
                    double ratio = ((double) fitWidth) / ((double) fitHeight);
                    if (fitWidth > fitHeight)
                    {
                        fitWidth = boundsWidth;
                        fitHeight = (int) (((double) boundsWidth) / ratio);
                        if (fitHeight > boundsHeight)
                        {
                            fitHeight = boundsHeight;
                            fitWidth = (int) (((double) boundsHeight) * ratio);
                        }
                    }
                    else
                    {
                        fitHeight = boundsHeight;
                        fitWidth = (int) (((double) boundsHeight) * ratio);
                        if (fitWidth > boundsWidth)
                        {
                            fitWidth = boundsWidth;
                            fitHeight = (int) (((double) boundsWidth) / ratio);
                        }
                    }
                }
                else
                {
                    // Without keepRatio, or with a non-positive dimension, the box takes the full
                    // bounds size.
                    fitWidth = boundsWidth;
                    fitHeight = boundsHeight;
                }
            }
            // Zero sizes become 1, so ResizeImage never asks for a bitmap with a zero dimension.
            fitWidth = (fitWidth != 0) ? fitWidth : 1;
            fitHeight = (fitHeight != 0) ? fitHeight : 1;
            if (center)
            {
                return new Rectangle(bounds.Left + ((boundsWidth - fitWidth) / 2), bounds.Top + ((boundsHeight - fitHeight) / 2), fitWidth, fitHeight);
            }
            return new Rectangle(bounds.Left, bounds.Top, fitWidth, fitHeight);
        }

        public static byte[] ResizeImage(byte[] data, Size maxSize)
        {
            if (((data != null) && (data.Length > 0)) && ((maxSize.Width > 0) && (maxSize.Height > 0)))
            {
                byte[] buffer = null;
                using (Stream input = new MemoryStream(data))
                {
                    using (Image image = Image.FromStream(input))
                    {
                        Size size = image.Size;
                        // Images with an alpha channel are re-encoded as PNG and all others as
                        // JPEG, whatever the input format was.
                        ImageFormat format = ((image.Flags & (int) ImageFlags.HasAlpha) != 0) ? ImageFormat.Png : ImageFormat.Jpeg;
                        // An image smaller than maxSize in both directions keeps its own size, so
                        // it is re-encoded but never enlarged.
                        if ((size.Width < maxSize.Width) && (size.Height < maxSize.Height))
                        {
                            maxSize = size;
                        }
                        // With stretch off and keepRatio on, only images larger than maxSize are
                        // scaled down: 1000x500 into 200x200 becomes 200x100.
                        Rectangle rectangle = FitRectangle(new Rectangle(Point.Empty, maxSize), size.Width, size.Height, false, true, true);
                        using (Image resized = new Bitmap(rectangle.Width, rectangle.Height))
                        {
                            Rectangle sourceRect = new Rectangle(0, 0, size.Width, size.Height);
                            using (Graphics graphics = Graphics.FromImage(resized))
                            {
                                if (format == ImageFormat.Png)
                                {
                                    // A transparent background preserves alpha for PNG; JPEG gets
                                    // white, so any transparent source pixels end up over white.
                                    graphics.Clear(Color.Transparent);
                                }
                                else
                                {
                                    graphics.Clear(Color.White);
                                }
                                graphics.DrawImage(image, new Rectangle(0, 0, rectangle.Width, rectangle.Height), sourceRect, GraphicsUnit.Pixel);
                            }
                            using (MemoryStream output = new MemoryStream())
                            {
                                resized.Save(output, format);
                                buffer = output.ToArray();
                            }
                        }
                    }
                }
                return buffer;
            }
            // Null or empty data, or a non-positive maxSize, returns the input unchanged. Data
            // that is not an image makes Image.FromStream throw, and that exception is not caught
            // here.
            return data;
        }

        /// <summary>
        /// error gives Failed, response gives Success, timeout gives Timeout, and anything else
        /// gives Unknown.
        /// </summary>
        public static ZALRELIN.Device.SyncResult ToSyncResult(IQResponseType type) =>
            ((type == IQResponseType.error) ? SyncResult.Failed : ((type == IQResponseType.response) ? SyncResult.Success : ((type == IQResponseType.timeout) ? SyncResult.Timeout : SyncResult.Unknown)));

        /// <summary>
        /// Added, Modified and Deleted map to add, update and remove; any other state gives none.
        /// </summary>
        public static MediaAction ToMediaAction(DataItemState state) =>
            ((state == DataItemState.Added) ? MediaAction.add : ((state == DataItemState.Modified) ? MediaAction.update : ((state == DataItemState.Deleted) ? MediaAction.remove : MediaAction.none)));
    }
}
