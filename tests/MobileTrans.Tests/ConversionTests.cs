/*
 * Runs one end-to-end conversion test. ffmpeg makes a 60-second WAV tone in a temporary folder, a
 * conversion task with Android audio settings turns it into an MP3 there, and ffprobe checks the
 * result's format and length. The task's progress reports, made from its state text and
 * percentage, are collected and checked for order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using ZALRELIN.Conversion;

namespace MobileTrans.Tests
{
    // A song the destination can't play goes through ConversionTaskItem, RemoteMediaConverter
    // and the engine stand-in (stubs/SolroTor, ffmpeg) and comes out in the destination's format.
    public class ConversionTests
    {
        [Fact]
        public void WavBecomesPlayableMp3OfTheSameLengthWithTheEngineStagesAsProgress()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mobiletrans-conversion-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string wav = Path.Combine(dir, "tone.wav");
                // lavfi's sine source gives a 440 Hz tone of exactly 60 seconds at 44100 Hz.
                Run("ffmpeg", "-nostdin -v error -f lavfi -i sine=frequency=440:duration=60 -ar 44100 \"" + wav + "\"");

                IConvertSettings settings = new ConvertSettings(EPEncodeParams.BuildAudioEncodeParams(A.DevicePlatform.Android));
                settings.OutputLocation = dir;
                var task = new ConversionTaskItem("Tone", wav, null, settings);
                var reports = new List<string>();
                // The list is locked because the event may be raised on a thread other than the
                // test's.
                task.ProgressChanged += (s, e) => { lock (reports) reports.Add(task.StateText + " " + e.ProgressPercentage); };
                task.Start();

                Assert.True(task.WaitDone(60000), task.StateText);
                Assert.Equal(Path.Combine(dir, "Tone.mp3"), task.OutputFileName);
                string probe = Run("ffprobe", "-v error -show_entries format=format_name,duration -of default=nw=1 \"" + task.OutputFileName + "\"");
                Assert.Contains("format_name=mp3", probe);
                double seconds = double.Parse(Regex.Match(probe, "duration=([0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
                // The range lets the MP3 length differ a little from the 60-second source.
                Assert.InRange(seconds, 59.9, 60.2);

                // Stage codes 1 (queued), 3 (encoding, with its percentage) and 7 (end) in order.
                Assert.Equal("Waiting 0", reports[0]);
                // At least one report shows Encoding with a percentage from 1 to 99.
                Assert.Contains(reports, r => Regex.IsMatch(r, "^Encoding [1-9][0-9]?$"));
                Assert.Equal("Complete 100", reports[reports.Count - 1]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Runs a tool and returns what it prints, failing the test on a nonzero exit code.
        /// </summary>
        static string Run(string file, string args)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(info))
            {
                // Output is read before waiting, so a full output pipe cannot block the tool while
                // the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }
    }
}
