// Stands in for the native UI framework "Transface" (the program's windows: connect, transfer, the
// tips, feedback, trial limit, recommendations, and its alerts). Every message the program sends it
// prints one line (the runtime does that); the windows and alerts it hands out are real NSWindow /
// NSAlert objects of this host, answered from stdin. Typed selectors go to its delegate.
using System;
using System.Collections.Generic;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.Host;
using MonoMac.ObjCRuntime;

namespace MonoMac.StandIns {

	/// <summary>
	/// Keeps nine named NSWindow objects, made with the object, and returns the same one for each
	/// window selector, while each alert selector returns a fresh NSAlert named only by the
	/// selector and, for commonAlert, its id. The trial limit window's Answered callback stores the
	/// code that trialLimitWindowReturnStatus reports and closes the window, and
	/// initializeTrialLimit: only resets that code to 0. setDelegate: hands the pointer to
	/// TextUI.UIDelegate, and the other messages have empty bodies.
	/// </summary>
	[NativeClass ("Transface")]
	class Transface : NativeObject {
		readonly Dictionary<string, NSWindow> windows = new Dictionary<string, NSWindow> ();
		readonly NSThread verifyThread = new NSThread ();
		int trialLimitStatus;

		public Transface ()
		{
			foreach (var name in new[] { "connectWindow", "transferWindow", "usbDebugTipWindow", "androidAuthorizeTipWindow", "androidReconnectTipWindow",
				"feedbackWindow", "trialLimitWindow", "androidRecommendationWindow", "iosRecommendationWindow" })
				windows [name] = new NSWindow (name);
			// The trial limit window's buttons: the code answered is what trialLimitWindowReturnStatus
			// reports, and the window closes.
			var trial = windows ["trialLimitWindow"];
			trial.Answered = code => {
				trialLimitStatus = code;
				trial.Close ();
			};
		}

		[Export ("setDelegate:")]
		void SetDelegate (IntPtr value)
		{
			TextUI.UIDelegate = value;
		}

		[Export ("setCollectDelegate:")]
		void SetCollectDelegate (IntPtr value) { }

		[Export ("connectWindow")]
		NSWindow ConnectWindow () => windows ["connectWindow"];

		[Export ("transferWindow")]
		NSWindow TransferWindow () => windows ["transferWindow"];

		[Export ("usbDebugTipWindow")]
		NSWindow UsbDebugTipWindow () => windows ["usbDebugTipWindow"];

		[Export ("androidAuthorizeTipWindow")]
		NSWindow AndroidAuthorizeTipWindow () => windows ["androidAuthorizeTipWindow"];

		[Export ("androidReconnectTipWindow")]
		NSWindow AndroidReconnectTipWindow () => windows ["androidReconnectTipWindow"];

		[Export ("feedbackWindow")]
		NSWindow FeedbackWindow () => windows ["feedbackWindow"];

		[Export ("trialLimitWindow")]
		NSWindow TrialLimitWindow () => windows ["trialLimitWindow"];

		[Export ("androidRecommendationWindow")]
		NSWindow AndroidRecommendationWindow () => windows ["androidRecommendationWindow"];

		[Export ("iosRecommendationWindow")]
		NSWindow IosRecommendationWindow () => windows ["iosRecommendationWindow"];

		[Export ("trialLimitWindowReturnStatus")]
		int TrialLimitWindowReturnStatus () => trialLimitStatus;

		[Export ("initializeTrialLimit:")]
		void InitializeTrialLimit (NSArray contacts)
		{
			trialLimitStatus = 0;
		}

		[Export ("registVerifyThread")]
		NSThread RegistVerifyThread () => verifyThread;

		[Export ("clearDataAlert:withPhone:")]
		NSAlert ClearDataAlert (NSArray contents, string phone) => new NSAlert ("clearDataAlert");

		[Export ("confirmContentAlert:destinationPhone:")]
		NSAlert ConfirmContentAlert (string source, string destination) => new NSAlert ("confirmContentAlert");

		[Export ("commonAlert:")]
		NSAlert CommonAlert (int alertId) => new NSAlert ("commonAlert:" + alertId);

		[Export ("commonAlert:withString:")]
		NSAlert CommonAlertWithString (int alertId, string text) => new NSAlert ("commonAlert:" + alertId);

		// The rest only show what they are given: the printed line is their rendering.
		[Export ("setTransferEnabled:")]
		void SetTransferEnabled (bool enabled) { }

		[Export ("setFlipEnabled:")]
		void SetFlipEnabled (bool enabled) { }

		[Export ("initializeFeedback:userEmail:")]
		void InitializeFeedback (NSArray logPaths, string email) { }

		[Export ("showAboutPanel")]
		void ShowAboutPanel () { }

		[Export ("mobile:didChangeName:")]
		void MobileDidChangeName (int mobile, string name) { }

		[Export ("mobile:didChangeIcon:")]
		void MobileDidChangeIcon (int mobile, NSImage icon) { }

		[Export ("mobile:didChangeState:")]
		void MobileDidChangeState (int mobile, int state) { }

		[Export ("mobile:didChangeConnectProgress:")]
		void MobileDidChangeConnectProgress (int mobile, float progress) { }

		[Export ("destionationDidChangeClearState:")]
		void DestinationDidChangeClearState (bool clear) { }

		[Export ("mobileDidChangeConnectCount:")]
		void MobileDidChangeConnectCount (int count) { }

		[Export ("content:didChangeState:")]
		void ContentDidChangeState (int content, int state) { }

		[Export ("content:didChangeItemCount:")]
		void ContentDidChangeItemCount (int content, int count) { }

		[Export ("content:didChangeEnable:")]
		void ContentDidChangeEnable (int content, bool enable) { }

		[Export ("content:didChangeCheckState:")]
		void ContentDidChangeCheckState (int content, bool check) { }

		[Export ("transferWillStart")]
		void TransferWillStart () { }

		[Export ("addTransferGroup:forContent:itemCount:")]
		void AddTransferGroup (int group, int content, int count) { }

		[Export ("addTransferTask:title:inGroup:")]
		void AddTransferTask (int task, string title, int group) { }

		[Export ("transferDidStart")]
		void TransferDidStart () { }

		[Export ("group:didChangeFinishItemCount:")]
		void GroupDidChangeFinishItemCount (int group, int count) { }

		[Export ("group:didChangeState:")]
		void GroupDidChangeState (int group, int state) { }

		[Export ("addGroupFinishItemCount:")]
		void AddGroupFinishItemCount (int group) { }

		[Export ("task:didChangeState:")]
		void TaskDidChangeState (int task, int state) { }

		[Export ("task:didChangeTransferProgress:")]
		void TaskDidChangeTransferProgress (int task, float progress) { }

		[Export ("task:didFailWithErrorCode:")]
		void TaskDidFailWithErrorCode (int task, int code) { }

		[Export ("transferProgressDidChanged:")]
		void TransferProgressDidChanged (float progress) { }

		[Export ("transferStateDidChanged:")]
		void TransferStateDidChanged (int state) { }
	}
}
