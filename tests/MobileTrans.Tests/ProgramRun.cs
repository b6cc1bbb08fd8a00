using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MobileTrans.Tests
{
	/// <summary>
	/// The program started as a user starts it (mono MobileTrans.exe), with its own home, temp and
	/// defaults folders; lines are typed on its stdin and its stdout is read line by line.
	/// </summary>
	public sealed class ProgramRun : IDisposable
	{
		readonly Process process;
		readonly List<string> lines = new List<string>();
		int read;
		public readonly string Home;

		/// <summary>
		/// With no adbServerPort the USB bus finds no phone; with one, it watches that adb server.
		/// </summary>
		public ProgramRun(int adbServerPort = 0)
		{
			Home = Path.Combine(Path.GetTempPath(), "mt-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Home);
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "MobileTrans.exe") + "\"")
			{
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir,
			};
			info.EnvironmentVariables["HOME"] = Home;
			info.EnvironmentVariables["TMPDIR"] = Home;
			info.EnvironmentVariables["MONOMAC_DEFAULTS"] = Path.Combine(Home, "defaults.plist");
			info.EnvironmentVariables["ADB"] = adbServerPort == 0 ? "/bin/true" : "/usr/bin/adb";
			if (adbServerPort != 0)
				info.EnvironmentVariables["ANDROID_ADB_SERVER_PORT"] = adbServerPort.ToString();
			process = Process.Start(info);
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
			process.BeginOutputReadLine();
		}

		public void Send(string line)
		{
			process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		/// <summary>
		/// The next line (after the last one waited for) that matches, or a failure after the timeout.
		/// </summary>
		public string WaitFor(string pattern, int seconds = 30)
		{
			var regex = new Regex(pattern);
			DateTime end = DateTime.Now.AddSeconds(seconds);
			lock (lines)
			{
				while (true)
				{
					for (; read < lines.Count; read++)
					{
						if (regex.IsMatch(lines[read]))
							return lines[read++];
					}
					if (DateTime.Now > end || process.HasExited && !Monitor.Wait(lines, 500))
						throw new TimeoutException("no line matching " + pattern + " in:\n" + string.Join("\n", lines));
					Monitor.Wait(lines, 500);
				}
			}
		}

		public string Output
		{
			get { lock (lines) return string.Join("\n", lines); }
		}

		public int WaitForExit(int seconds = 30)
		{
			Assert.True(process.WaitForExit(seconds * 1000), "the program did not end:\n" + Output);
			process.WaitForExit();
			return process.ExitCode;
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			process.WaitForExit();
			try { Directory.Delete(Home, true); } catch (IOException) { }
		}
	}
}
