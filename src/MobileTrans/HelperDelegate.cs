using MonoMac.AppKit;
using Product.Helper;

namespace MobileTrans
{
	/// <summary>
	/// Receives the product helper's online licence check result and hands it to the application.
	/// </summary>
	public class HelperDelegate : CBSRegCheckerDelegate
	{
		public override void Message(CBSRegCheckResult result, string message)
		{
			InvokeOnMainThread(() => {
				var app = (AppDelegate)NSApplication.SharedApplication.Delegate;
				app.RegistVerifyDidFinish(result, message);
			});
		}
	}
}
