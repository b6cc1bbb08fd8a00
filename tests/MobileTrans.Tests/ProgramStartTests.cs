/*
 * Checks a first, unregistered start with no adb: the register sheet comes before the USB
 * listener, closing it starts listening, and Quit stops the helper and exits with code 0.
 */
using Xunit;

namespace MobileTrans.Tests
{
	public class ProgramStartTests
	{
		[Fact]
		public void UnregisteredStartShowsTheRegisterSheetFirstAndListensWhenItCloses()
		{
			using (var app = new ProgramRun())
			{
				app.WaitFor(@"^NSWindow setTitle: connectWindow MobileTrans\(Trial\)$");
				app.WaitFor(@"^RegisterCtl showRegisterSheet:");
				Assert.DoesNotContain("USBNotifier startListen", app.Output);
				// The start's usage statistics reach the product helper.
				Assert.Contains("WSHPHelper autoCreatedIncreaseDataCollect:key: RunTimeCount 1", app.Output);
				app.Send("close");
				app.WaitFor(@"^MainController IinitializeComponent");
				app.WaitFor(@"^USBNotifier startListen$");
				app.Send("menu Quit");
				app.WaitFor(@"^WSHPHelper stopHelper$");
				Assert.Equal(0, app.WaitForExit());
			}
		}
	}
}
