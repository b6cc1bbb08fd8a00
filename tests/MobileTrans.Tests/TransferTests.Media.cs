using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MobileTrans.Tests
{
	public partial class TransferTests
	{
		/// <summary>
		/// Each of these source files is on the destination at the same place under sdcard/, with
		/// the same bytes, and is listed by the destination's media store.
		/// </summary>
		static void AssertFilesArrived(StandInPhone source, StandInPhone dest, params string[] files)
		{
			foreach (string file in files)
			{
				string arrived = Path.Combine(dest.Folder, "sdcard", file);
				Assert.True(File.Exists(arrived), file + " did not arrive");
				Assert.Equal(File.ReadAllBytes(Path.Combine(source.Folder, "sdcard", file)), File.ReadAllBytes(arrived));
				Assert.Contains("<path>/sdcard/" + file + "</path>", File.ReadAllText(Path.Combine(dest.Folder, "media.xml")));
			}
		}

		/// <summary>How many more entries of this kind the destination's media store lists than bob's sample.</summary>
		static int Added(StandInPhone dest, string element)
		{
			return Count(Path.Combine(dest.Folder, "media.xml"), "<" + element + " ") - Count(Path.Combine(StandInPhone.RepoRoot, "stubs", "phones", "bob", "media.xml"), "<" + element + " ");
		}

		[Fact]
		public void PhotosArriveInTheirFolders()
		{
			// Camera photos go to the destination's camera folder, a screenshot to a new folder of its folder's name.
			Copy(new TransferParam { PhotoNeedTransfer = true }, new PhotoStatisticsItem(), (source, dest) => {
				AssertFilesArrived(source, dest, "DCIM/Camera/IMG_20150410_101500.jpg", "DCIM/Camera/IMG_20150411_183000.jpg", "Pictures/Screenshots/Screenshot_20150412.png");
				Assert.Equal(3, Added(dest, "image"));
			});
		}

		[Fact]
		public void VideosArriveConvertedWhereTheDestinationCannotPlayThem()
		{
			// The source also holds a Matroska video in Movies, which the destination (an Android phone) is taken not to play.
			Copy(new TransferParam { VideoNeedTransfer = true }, new VideoStatisticsItem(), (source, dest) => {
				AssertFilesArrived(source, dest, "DCIM/Camera/VID_20150410_102000.mp4");
				string converted = Path.Combine(dest.Folder, "sdcard", "Movies", "trip.mp4");
				Assert.True(File.Exists(converted), "the converted video did not arrive");
				Assert.Equal("h264\nmov,mp4,m4a,3gp,3g2,mj2", Run("ffprobe", "-v error -select_streams v -show_entries format=format_name:stream=codec_name -of default=nw=1:nk=1 \"" + converted + "\"").Trim());
				Assert.Contains("<path>/sdcard/Movies/trip.mp4</path>", File.ReadAllText(Path.Combine(dest.Folder, "media.xml")));
				Assert.Equal(2, Added(dest, "video"));
			}, prepareSource: folder => {
				Directory.CreateDirectory(Path.Combine(folder, "sdcard", "Movies"));
				Run("ffmpeg", string.Format("-v quiet -i \"{0}\" -c copy \"{1}\"", Path.Combine(folder, "sdcard", "DCIM", "Camera", "VID_20150410_102000.mp4"), Path.Combine(folder, "sdcard", "Movies", "trip.mkv")));
			});
		}

		static string Run(string program, string args)
		{
			var p = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true });
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}
}
