/*
 * Copies music and apps from alice's sample to bob's through the shared Copy helper, then checks
 * bob's folder: bytes of copied files, the WAV turned into an MP3, the playlist's member and the
 * installed packages. Probe runs ffprobe for the format and duration checks.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MobileTrans.Tests
{
	public partial class TransferTests
	{
		[Fact]
		public void MusicArrivesWithTheUnplayableSongConverted()
		{
			Copy(new TransferParam { MusicNeedTransfer = true }, new MusicStatisticsItem(), (source, dest) => {
				string music = Path.Combine(dest.Folder, "sdcard", "Music");
				string mp3 = "Morning Tune.mp3";
				Assert.Equal(File.ReadAllBytes(Path.Combine(source.Folder, "sdcard", "Music", mp3)), File.ReadAllBytes(Path.Combine(music, mp3)));
				// The WAV arrives in the destination's format, about as long as the source's.
				Assert.False(File.Exists(Path.Combine(music, "Doorbell.wav")));
				string probe = Probe(Path.Combine(music, "Doorbell.mp3"));
				Assert.Contains("format_name=mp3", probe);
				// Parsed with the invariant culture so the dot in ffprobe's output reads the same
				// in every locale.
				Assert.InRange(double.Parse(Regex.Match(probe, "duration=([0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture), 0.45, 0.6);
				string media = File.ReadAllText(Path.Combine(dest.Folder, "media.xml"));
				Assert.Contains("/sdcard/Music/Morning Tune.mp3", media);
				Assert.Contains("/sdcard/Music/Doorbell.mp3", media);
				// The source's playlist arrives holding the copied song.
				string id = Regex.Match(media, "<audio id=\"([0-9]+)\">\\s*<name>Morning Tune</name>\\s*<path>/sdcard/Music/").Groups[1].Value;
				Assert.Matches("<playlist id=\"[0-9]+\">\\s*<name>Favourites</name>\\s*<members>\\s*<item[^>]*>" + id + "</item>\\s*</members>", media);
			}, prepareSource: folder => {
				string file = Path.Combine(folder, "media.xml");
				// Appended to the source's media store before its phone process starts, so the
				// source has a playlist to send.
				File.WriteAllText(file, File.ReadAllText(file).Replace("</media>", "<playlist id=\"1\"><name>Favourites</name><members><item order=\"0\">5</item></members></playlist></media>"));
			});
		}

		[Fact]
		public void AppsAreInstalledOnTheDestination()
		{
			Copy(new TransferParam { AppNeedTransfer = true }, new AppStatisticsItem(), (source, dest) => {
				string apps = File.ReadAllText(Path.Combine(dest.Folder, "apps.xml"));
				foreach (string package in new[] { "com.example.notes", "com.example.weather", "com.example.chess" })
				{
					Assert.Contains("<packagename>" + package + "</packagename>", apps);
					// The chess package is compared with bob's sample apk, so the destination must
					// keep its own copy.
					Assert.Equal(File.ReadAllBytes(Path.Combine(package == "com.example.chess" ? StandInPhone.RepoRoot + "/stubs/phones/bob" : source.Folder, "apps", package + ".apk")),
						File.ReadAllBytes(Path.Combine(dest.Folder, "apps", package + ".apk")));
				}
				Assert.DoesNotContain("com.android.mms", apps);
			});
		}

		static string Probe(string file)
		{
			// nw=1 drops the section wrappers but keeps key=value lines, which the format and
			// duration checks match on.
			var info = new ProcessStartInfo("ffprobe", "-v error -show_entries format=format_name,duration -of default=nw=1 \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}
	}
}
