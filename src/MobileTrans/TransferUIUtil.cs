/*
 * Process-wide helper that presents windows as sheets on DocWindow. A sheet is shown only when no
 * modal window exists or the modal one has no sheet attached. After starting a sheet, the code
 * runs a modal loop on DocWindow until the sheet-end callback stops it. It then returns the code
 * that callback recorded.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace MobileTrans
{
	public partial class TransferUIUtil:NSObject
	{
		public NSWindow DocWindow{ get; set; }

		private static volatile TransferUIUtil _instance = null;
		private static readonly object lockHelper = new object();

		private TransferUIUtil ()
		{
		}

		public static TransferUIUtil SharedInstance()
		{
			// Double-checked locking: the volatile field lets the lock be skipped once the
			// instance exists.
			if (_instance == null) {
				lock(lockHelper) {
					if (_instance == null) {
						_instance = new TransferUIUtil ();
					}
				}
			}
			return _instance;
		}

		public void ShowModalWindow (NSWindow window)
		{
			lock (this) {
				// Window work is dispatched to the main thread, and a window is skipped while
				// another sheet is already attached to the modal window.
				InvokeOnMainThread (() => {
					NSWindow modalWindow = NSApplication.SharedApplication.ModalWindow;
					if (modalWindow == null ||modalWindow.AttachedSheet == null){
						ShowWindowSheetForrespond(window);
					}
				});
			}
		}

		[Export("ShowWindowSelector:")]
		public void ShowWindowSelector(NSObject obj)
		{
			if (DocWindow == null) {
				return ;
			}
			NSWindow window = obj as NSWindow;
			NSApplication.SharedApplication.BeginSheet (window, DocWindow);
		}

		public int ShowModalWindowSelector(NSObject obj)
		{
			NSWindow window = obj as NSWindow;
			return NSApplication.SharedApplication.RunModalForWindow (window);
		}

		[Export("ShowWindowSheetForrespond:")]
		public int ShowWindowSheetForrespond(NSObject obj)
		{
			// Returns 0 without showing anything when no DocWindow has been set.
			if ( DocWindow == null ){
				return 0;
			}

			sheetRetCode = 0;
			NSWindow window = obj as NSWindow;
			NSApplication.SharedApplication.BeginSheet (window, 
			                                            DocWindow,
			                                            this,
			                                            new MonoMac.ObjCRuntime.Selector("sheetDidEnd:returnCode:contextInfo:"),
			                                            IntPtr.Zero);

			// Blocks here until SheetWindowDidEnd calls StopModalWithCode, so sheetRetCode holds
			// the sheet's return code when read below.
			NSApplication.SharedApplication.RunModalForWindow (DocWindow);

			return this.sheetRetCode;
		}

		int sheetRetCode = 0;
		[Export("sheetDidEnd:returnCode:contextInfo:")]
		public void SheetWindowDidEnd( NSWindow sheet, int retCode, IntPtr contextInfo ){
			sheetRetCode = retCode;
			sheet.OrderOut( this );
			NSApplication.SharedApplication.StopModalWithCode (retCode);
		}
	}
}
