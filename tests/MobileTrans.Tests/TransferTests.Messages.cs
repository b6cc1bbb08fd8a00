using System;
using System.IO;
using System.Linq;
using System.Xml;
using MonoMac.Host;
using Xunit;
using ZALRELIN.Device;

namespace MobileTrans.Tests
{
	public partial class TransferTests
	{
		static XmlElement[] Elements(string folder, string file, string name)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(folder, file));
			return doc.GetElementsByTagName(name).Cast<XmlElement>().ToArray();
		}

		static string Field(XmlElement e, string name)
		{
			return e[name] == null ? null : e[name].InnerText;
		}

		/// <summary>The daemon leaves a 0 flag out (an absent flag reads as 0).</summary>
		static string Flag(XmlElement e, string name)
		{
			return Field(e, name) ?? "0";
		}

		[Fact]
		public void SmsThreadsArriveWithTheirMessages()
		{
			// The destination's default SMS app is switched to the daemon and back, each time with an
			// alert that asks the user to confirm it on the phone; it is answered "done" (1).
			int asked = 0;
			Action<string> confirm = line => {
				if (line.StartsWith("NSAlert runModal commonAlert:"))
				{
					asked++;
					TextUI.Post("answer 1");
				}
			};
			TextUI.Output += confirm;
			try
			{
				Copy(new TransferParam { SMSNeedTransfer = true }, new SmsStatisticsItem(), (source, dest) => {
					var sent = Elements(source.Folder, "sms.xml", "sms");
					var held = Elements(dest.Folder, "sms.xml", "sms");
					Assert.Equal(Elements(Path.Combine(StandInPhone.RepoRoot, "stubs", "phones", "bob"), "sms.xml", "sms").Length + sent.Length, held.Length);
					foreach (var s in sent)
					{
						var got = held.Where(d => Field(d, "number") == Field(s, "number") && Field(d, "content") == Field(s, "content")).ToArray();
						Assert.True(got.Length == 1, Field(s, "content"));
						Assert.Equal(Field(s, "time"), Field(got[0], "time"));
						Assert.Equal(Field(s, "type"), Field(got[0], "type"));
						if (Field(s, "type") == "InBox")
							Assert.Equal(Flag(s, "read"), Flag(got[0], "read"));
					}
					// One thread per number: the messages of a number share their thread.
					foreach (var number in sent.Select(s => Field(s, "number")).Distinct())
						Assert.Single(held.Where(d => Field(d, "number") == number).Select(d => Field(d, "threadid")).Distinct());
					Assert.Equal("com.android.mms", Field(Elements(dest.Folder, "device.xml", "phone")[0], "smsapp"));
				});
			}
			finally
			{
				TextUI.Output -= confirm;
			}
			Assert.Equal(2, asked);
		}

		/// <summary>
		/// AndroidDevice names no call log capability, so the program's statistics mark the call log
		/// unsupported and load none of it; here the source's call log is loaded first, as the
		/// statistics load a content the phone supports.
		/// </summary>
		sealed class SourceCallLogStatistics : CalllogStatisticsItem
		{
			public override void LoadStat(IMobileDevice sourceDevice, IMobileDevice destDevice, bool forceReload)
			{
				sourceDevice.CallManager.CallLog.Load(null, null).WaitDone();
				base.LoadStat(sourceDevice, destDevice, forceReload);
			}
		}

		[Fact]
		public void CallLogArrives()
		{
			Copy(new TransferParam { CallLogNeedTransfer = true }, new SourceCallLogStatistics(), (source, dest) => {
				var calls = Elements(source.Folder, "calllog.xml", "calllog");
				var held = Elements(dest.Folder, "calllog.xml", "calllog");
				Assert.Equal(Elements(Path.Combine(StandInPhone.RepoRoot, "stubs", "phones", "bob"), "calllog.xml", "calllog").Length + calls.Length, held.Length);
				foreach (var c in calls)
					Assert.Single(held.Where(d => Field(d, "number") == Field(c, "number") && Field(d, "time") == Field(c, "time")
						&& Field(d, "duration") == Field(c, "duration") && Field(d, "type") == Field(c, "type")));
			});
		}
	}
}
