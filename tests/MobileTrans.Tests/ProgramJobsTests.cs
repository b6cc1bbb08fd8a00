/*
 * Drives the program as a separate process through ProgramRun, typing commands on its stdin and
 * waiting for its trace lines. Started gets each test past the register sheet that an unregistered
 * start shows. WithPhones also plugs StandInPhone processes into an adb server on a random port
 * that the program watches, runs the job, then tears everything down. WaitFor only looks past the
 * last line it matched, so each test's expected lines must come in the order the program writes
 * them.
 */
using System;
using System.IO;
using Xunit;

namespace MobileTrans.Tests
{
	/// <summary>
	/// The program's jobs from its start, typed on its stdin as a user would.
	/// </summary>
	public class ProgramJobsTests
	{
		static ProgramRun Started(int adbServerPort = 0)
		{
			var app = new ProgramRun(adbServerPort);
			// The register sheet comes first, and only closing it starts the USB listener, so
			// returning after startListen means phones can now be plugged in.
			app.WaitFor(@"^RegisterCtl showRegisterSheet:");
			app.Send("close");
			app.WaitFor(@"^USBNotifier startListen$");
			return app;
		}

		[Fact]
		public void RegisteringIsRefusedAndTheProgramStaysATrial()
		{
			using (var app = Started())
			{
				app.Send("menu Register");
				app.WaitFor(@"^RegisterCtl showRegisterSheet:");
				app.Send("register someone@example.com 1234-5678");
				app.WaitFor(@"^IMRegisterMgr registerEmail:sn: someone@example.com 1234-5678$");
				app.WaitFor(@"refused");
				app.Send("close");
				app.WaitFor(@"^NSWindow setTitle: connectWindow MobileTrans\(Trial\)$");
				app.Send("trialRegist");
				app.WaitFor(@"^NSApplication runModalForWindow: registerWindow$");
				app.Send("close");
				app.WaitFor(@"^NSWindow setTitle: connectWindow MobileTrans\(Trial\)$");
			}
		}

		[Fact]
		public void LinksOpenTheirUrls()
		{
			using (var app = Started())
			{
				// A matched line is used up, so each of the seven items must produce its own
				// openURL line.
				foreach (string item in new[] { "FAQ", "Online Help", "Order", "Live Chat", "Review", "Follow", "View Our Facebook" })
				{
					app.Send("menu " + item);
					app.WaitFor(@"^NSWorkspace openURL: https://www\.example\.com/mobiletrans/");
				}
				app.Send("readSupportedList");
				app.WaitFor(@"^NSWorkspace openURL: https://www\.example\.com/mobiletrans/supported-phones$");
				// Output holds every line, matched or not, so these checks find links among lines
				// the loop already used up.
				Assert.Contains("openURL: https://www.example.com/mobiletrans/buy", app.Output);
				Assert.Contains("openURL: https://www.example.com/mobiletrans/facebook", app.Output);
			}
		}

		[Fact]
		public void FeedbackGetsTheLogFilesAndNoEmailFromATrial()
		{
			using (var app = Started())
			{
				app.Send("menu Feedback");
				// WaitFor returns the matched line, so the log path under this run's own Home and
				// the trailing nil email are checked on the same feedback call.
				string line = app.WaitFor(@"^Transface initializeFeedback:userEmail: ");
				Assert.Contains(Path.Combine(app.Home, ".config", "MobileTrans", "MobileTrans.log"), line);
				Assert.EndsWith(" nil", line);
				app.WaitFor(@"^NSWindow makeKeyAndOrderFront: feedbackWindow$");
			}
		}

		[Fact]
		public void AboutUpdatesHideAndQuitWithPhonesConnectedAndTheSettingsSaved()
		{
			WithPhones(new[] { "bob", "alice" }, (app, phones) => {
				app.Send("menu About");
				app.WaitFor(@"^Transface showAboutPanel$");
				app.Send("menu Check for Updates");
				app.WaitFor(@"^SUUpdater checkForUpdates: no update found$");
				app.Send("menu Hide");
				app.WaitFor(@"^NSApplication hide:$");
				app.Send("menu Quit");
				// Quit must end the process with code 0 within ten seconds, and the saved config
				// then counts one run, as every ProgramRun starts from an empty Home.
				Assert.Equal(0, app.WaitForExit(10));
				Assert.Contains("<RunTimeCount>1</RunTimeCount>", File.ReadAllText(Path.Combine(app.Home, ".config", "MobileTrans", "IniConfig.xml")));
			});
		}

		/// <summary>
		/// The started program with stand-in phones plugged into an adb server of their own; the
		/// destination slot is filled first, so the first phone is the destination.
		/// </summary>
		static void WithPhones(string[] samples, Action<ProgramRun, StandInPhone[]> job, bool unauthorized = false)
		{
			// Ports 5040 to 5439, so tests running at once are unlikely to share an adb server.
			int adbServerPort = 5040 + new Random().Next(0, 400);
			var phones = new StandInPhone[samples.Length];
			try
			{
				using (var app = Started(adbServerPort))
				{
					for (int i = 0; i < samples.Length; i++)
					{
						// Each phone is plugged only after the program listens, and its connect
						// count is awaited before the next one, so the counts arrive as 1, 2, 3 in
						// order.
						phones[i] = new StandInPhone(samples[i], null, adbServerPort, unauthorized);
						app.WaitFor(@"^Transface mobileDidChangeConnectCount: " + (i + 1) + "$", 60);
						if (i == 1)
							app.WaitFor(@"^Transface setTransferEnabled: 1$", 90);
					}
					// The program still runs during job; leaving the using kills it before the
					// phones are disposed in finally.
					job(app, phones);
				}
			}
			finally
			{
				// An entry stays null if its constructor threw, so only started phones are
				// disposed; the adb server is killed last.
				foreach (var phone in phones)
				{
					if (phone != null)
						phone.Dispose();
				}
				StandInPhone.Adb("kill-server", adbServerPort);
			}
		}

		[Fact]
		public void ContentsSlotsAndTheClearChoiceFollowTheUser()
		{
			WithPhones(new[] { "bob", "alice" }, (app, phones) => {
				app.Send("getDeviceType: 1");
				app.WaitFor(@"^-> 2$");
				// Unticking all seven contents (1 to 64, doubling) leaves nothing to copy, which
				// disables copying; ticking 1 again re-enables it.
				foreach (int content in new[] { 1, 2, 4, 8, 16, 32, 64 })
					app.Send("setContent:isTransfer: " + content + " 0");
				app.WaitFor(@"^Transface setTransferEnabled: 0$");
				app.Send("setContent:isTransfer: 1 1");
				app.WaitFor(@"^Transface setTransferEnabled: 1$");
				app.Send("setClearDestination: 1");
				app.WaitFor(@"^Transface clearDataAlert:withPhone: \(1\) ""Standin B2""$");
				app.Send("answer 1");
				app.WaitFor(@"^Transface destionationDidChangeClearState: 1$");
				// Copying with the clear chosen asks once more; declined, nothing is copied.
				app.Send("startTransfer");
				app.WaitFor(@"^Transface trialLimitWindow$");
				app.Send("answer 1");
				app.WaitFor(@"^Transface confirmContentAlert:destinationPhone: ""Standin A1"" ""Standin B2""$");
				app.Send("answer 0");
				// Send does not wait, so this round trip makes sure the declined answer was
				// handled before Output is searched.
				app.Send("getDeviceType: 0");
				app.WaitFor(@"^-> 2$");
				Assert.DoesNotContain("Transface transferWillStart", app.Output);
				// Swapped, bob is the source: his 2 contacts are counted, and the clear choice is dropped.
				app.Send("swapSourceAndDestination");
				app.WaitFor(@"^Transface destionationDidChangeClearState: 0$");
				app.WaitFor(@"^Transface content:didChangeItemCount: 1 2$", 60);
			});
		}

		[Fact]
		public void APhoneNotYetAllowingThisComputerShowsTheAuthorizeTipThenConnectsOnceAllowed()
		{
			WithPhones(new[] { "bob" }, (app, phones) => {
				// The unauthorized phone still counted as connected in WithPhones, and the program
				// puts the authorize tip over the connect window.
				app.WaitFor(@"^NSApplication beginSheet:modalForWindow: androidAuthorizeTipWindow connectWindow$", 60);
				phones[0].Allow();
				app.WaitFor(@"^NSWindow close androidAuthorizeTipWindow$", 30);
				app.WaitFor(@"^Transface mobile:didChangeName: 1 ""Standin B2""$", 60);
				app.WaitFor(@"^Transface mobile:didChangeState: 1 3$", 60);
			}, unauthorized: true);
		}

		[Fact]
		public void AThirdPhoneTakesASlotOnRequestAndAPhoneReconnects()
		{
			WithPhones(new[] { "bob", "alice", "alice" }, (app, phones) => {
				// The third phone, a second copy of alice's sample, takes slot 1.
				app.Send("randomReplaceMobile");
				app.WaitFor(@"^Transface mobile:didChangeName: 1 ""StandIn A1""$", 60);
				app.WaitFor(@"^Transface mobile:didChangeState: 1 3$", 60);
				app.Send("stopConnectDevice: 0");
				app.Send("retryConnectDevice: 0");
				app.WaitFor(@"^Transface mobile:didChangeState: 0 3$", 60);
			});
		}
	}
}
