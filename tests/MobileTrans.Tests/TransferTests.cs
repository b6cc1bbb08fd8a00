using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using MobileTrans.UI;
using MonoMac.Foundation;
using MonoMac.Host;
using Xunit;

namespace MobileTrans.Tests
{
	/// <summary>
	/// Each content copied between two stand-in phones by the program's own TransferController,
	/// with the phones connected through DeviceManager and AndroidDevice as the program connects
	/// them; what the destination phone holds afterwards is read from its folder.
	/// </summary>
	[Collection("phones")]
	public partial class TransferTests
	{
		/// <summary>
		/// Copies what param ticks from alice to bob; trialCount is the trial's contact limit
		/// (int.MaxValue: no limit, as behind the trial check). Returns bob's folder.
		/// </summary>
		static void Copy(TransferParam param, TransferStatisticsItem content, Action<StandInPhone, StandInPhone> check, int trialCount = int.MaxValue, Action<string> prepareSource = null, Action<TransferController> whileWorking = null, TransferWorkState expected = TransferWorkState.Completed)
		{
			using (var source = new StandInPhone("alice", prepareSource))
			using (var dest = new StandInPhone("bob"))
			{
				var sourceDevice = source.Connect();
				var destDevice = dest.Connect();
				// The counts are loaded first, as the program's statistics do before Copy is enabled.
				var loaded = new ManualResetEvent(false);
				content.itemLoaded += (s, e) => loaded.Set();
				content.LoadStat(sourceDevice, destDevice, false);
				Assert.True(loaded.WaitOne(60000), "the counts did not load");
				var controller = new TransferController(destDevice, sourceDevice, param, trialCount, new Transface());
				var state = TransferWorkState.None;
				var closer = new Thread(() => {
					while ((state = controller.CurrentState) == TransferWorkState.None || state == TransferWorkState.Working)
					{
						if (state == TransferWorkState.Working && whileWorking != null)
						{
							whileWorking(controller);
							whileWorking = null;
						}
						Thread.Sleep(200);
					}
					TextUI.Post("close");
				}) { IsBackground = true };
				closer.Start();
				// Started on the main thread, as the UI's startTransfer is: the worker's alerts then come
				// after the transfer sheet, on top of it.
				controller.InvokeOnMainThread(() => controller.StartTransfer());
				Assert.Equal(expected, state);
				check(source, dest);
			}
		}

		[Fact]
		public void ClearedDestinationHoldsOnlyWhatWasCopied()
		{
			Copy(new TransferParam { ContactNeedTransfer = true, CleanBeforeTransfer = true }, new ContactStatisticsItem(), (source, dest) => {
				string contacts = File.ReadAllText(Path.Combine(dest.Folder, "contacts.xml"));
				Assert.Equal(7, Regex.Matches(contacts, "<contact ").Count);
				Assert.DoesNotContain("Erin", contacts);
			});
		}

		[Fact]
		public void CancelledTransferStopsAndCopiesNoMore()
		{
			// The source holds 21 videos; the transfer is cancelled as soon as it works.
			string lastGroupState = null;
			Action<string> watch = line => { if (line.StartsWith("Transface group:didChangeState:")) lastGroupState = line; };
			TextUI.Output += watch;
			try
			{
				Copy(new TransferParam { VideoNeedTransfer = true }, new VideoStatisticsItem(), (source, dest) => {
					Assert.True(Directory.GetFiles(Path.Combine(dest.Folder, "sdcard", "DCIM", "Camera"), "*.mp4").Length < 21);
					// The cancelled group ends failed (6), not finished.
					Assert.True(SpinWait.SpinUntil(() => lastGroupState != null && lastGroupState.EndsWith(" 6"), 30000), lastGroupState);
				}, prepareSource: folder => {
					string camera = Path.Combine(folder, "sdcard", "DCIM", "Camera");
					for (int i = 0; i < 20; i++)
						File.Copy(Path.Combine(camera, "VID_20150410_102000.mp4"), Path.Combine(camera, "VID_2015041" + i + ".mp4"));
				}, whileWorking: controller => controller.CancelTransfer(), expected: TransferWorkState.Canceled);
			}
			finally
			{
				TextUI.Output -= watch;
			}
		}

		[Fact]
		public void ATransferWithNothingToCopyLeavesTheNextOneItsOwnTaskStates()
		{
			// The call log is not loaded, so there is nothing to copy and the transfer is cancelled
			// before it works; the next one reports each contact's success once.
			Copy(new TransferParam { CallLogNeedTransfer = true }, new ContactStatisticsItem(), (source, dest) => { }, expected: TransferWorkState.Canceled);
			int succeeded = 0;
			Action<string> count = line => { if (Regex.IsMatch(line, "^Transface task:didChangeState: [0-9]+ 3$")) Interlocked.Increment(ref succeeded); };
			TextUI.Output += count;
			try
			{
				Copy(new TransferParam { ContactNeedTransfer = true }, new ContactStatisticsItem(), (source, dest) => { });
			}
			finally
			{
				TextUI.Output -= count;
			}
			Assert.Equal(7, succeeded);
		}

		static int Count(string file, string pattern)
		{
			return Regex.Matches(File.ReadAllText(file), pattern).Count;
		}

		[Fact]
		public void ContactsArriveWithTheirFields()
		{
			Copy(new TransferParam { ContactNeedTransfer = true }, new ContactStatisticsItem(), (source, dest) => {
				string contacts = File.ReadAllText(Path.Combine(dest.Folder, "contacts.xml"));
				Assert.Equal(2 + 7, Regex.Matches(contacts, "<contact ").Count);
				Assert.Contains("<givenname>Carol</givenname>", contacts);
				Assert.Contains("+15550100303", contacts);
				Assert.Contains("<city>Springfield</city>", contacts);
				Assert.Contains("<nickname>", contacts);
				// The photo too: the destination holds its own photos and the source's.
				Assert.Equal(Count(Path.Combine(source.Folder, "contacts.xml"), "<icondata>") + Count(Path.Combine(StandInPhone.RepoRoot, "stubs", "phones", "bob", "contacts.xml"), "<icondata>"), Count(Path.Combine(dest.Folder, "contacts.xml"), "<icondata>"));
			});
		}

		[Fact]
		public void TrialCopiesAtMostFiveContacts()
		{
			// The source holds 7 contacts, and SMS is ticked too.
			Copy(new TransferParam { ContactNeedTransfer = true, SMSNeedTransfer = true }, new ContactStatisticsItem(), (source, dest) => {
				string contacts = File.ReadAllText(Path.Combine(dest.Folder, "contacts.xml"));
				Assert.Equal(2 + 5, Regex.Matches(contacts, "<contact ").Count);
				Assert.Contains("<givenname>Gus</givenname>", contacts);
				Assert.DoesNotContain("<givenname>Hal</givenname>", contacts);
				Assert.Equal(Count(Path.Combine(StandInPhone.RepoRoot, "stubs", "phones", "bob", "sms.xml"), "<sms "), Count(Path.Combine(dest.Folder, "sms.xml"), "<sms "));
			}, 5);
		}
	}
}
