/*
 * Checks the APK reader against one small package in three ways: a full decode of the manifest and
 * resource table from a path, a decode of the manifest alone from a stream, and whether disposing
 * the zip directory lets go of the file.
 */
using System.IO;
using Xunit;
using ZALRELIN.Device.Android;

namespace MobileTrans.Tests
{
    // Reading an APK: binary AndroidManifest.xml and resources.arsc.
    // data/tiny.apk was built by aapt: package org.example.tiny, versionCode 42, versionName 1.2.3,
    // minSdkVersion 9, label @string/app_name ("Tiny & Co", fr "Petit", zh-rTW "小程式"),
    // icon @drawable/icon (1x1 PNGs in drawable-mdpi and drawable-hdpi).
    public class ApkDecoderTests
    {
        private static readonly string Apk = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", "tiny.apk");

        [Fact]
        public void DecodeReadsManifestLabelsAndIcons()
        {
            using (var decoder = new ApkDecoder(Apk))
            {
                Assert.True(decoder.Decode());
                Assert.Equal("org.example.tiny", decoder.PackageName);
                Assert.Equal(42, decoder.VersionCode);
                Assert.Equal("1.2.3", decoder.VersionName);
                Assert.Equal("9", decoder.MinSdkVersion);
                // Empty language and country select the default string; "fr" with a null country
                // and "zh" with "TW" select the localized ones, so both a null and an empty
                // country are accepted.
                Assert.Equal("Tiny & Co", decoder.GetAppName(string.Empty, string.Empty));
                Assert.Equal("Petit", decoder.GetAppName("fr", null));
                Assert.Equal("小程式", decoder.GetAppName("zh", "TW"));
                // The keys are copied into a SortedSet so the check does not depend on the
                // dictionary's order.
                Assert.Equal(new[] { "-hdpi-v4", "-mdpi-v4" }, new System.Collections.Generic.SortedSet<string>(decoder.AppIconList.Keys));
                byte[] icon = decoder.DefaultAppIcon;
                // Only the four-byte PNG signature is compared, so the test holds whichever
                // density DefaultAppIcon picks.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { icon[0], icon[1], icon[2], icon[3] });
            }
        }

        [Fact]
        public void DirectoryOpenedFromAPathClosesItsFile()
        {
            var directory = new ZALRELIN.Device.Android.Common.Apk.directory.ZipRODirectory(Apk);
            Assert.True(directory.ContainsFile("AndroidManifest.xml"));
            directory.Dispose();
            // This exclusive read-write open is the real check that Dispose released the file. No
            // Assert is needed, because any exception here fails the test.
            File.Open(Apk, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void DecodePackageReadsTheManifestAlone()
        {
            // The test owns the stream. The nested using statements dispose the decoder first and
            // then the stream.
            using (var stream = File.OpenRead(Apk))
            using (var decoder = new ApkDecoder(stream))
            {
                // DecodePackage reads only the manifest, so only the package and version fields
                // are checked here.
                Assert.True(decoder.DecodePackage());
                Assert.Equal("org.example.tiny", decoder.PackageName);
                Assert.Equal(42, decoder.VersionCode);
                Assert.Equal("1.2.3", decoder.VersionName);
            }
        }
    }
}
