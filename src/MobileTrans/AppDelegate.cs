/*
 * Acts as the Cocoa application delegate. It boots the app, runs the license flow, records usage
 * statistics and answers main-menu actions. FinishedLaunching builds the shared state in a fixed
 * order: configuration, the adb copies, logging, the registration manager and controller, the
 * Sparkle updater, the WSHPHelper service with its data collection, and then the Transface UI with
 * its controllers. Registration state picks the next path: an unregistered user gets the register
 * sheet, and the main controller is initialized when that window closes. A registered user gets a
 * background license check and immediate initialization. WillTerminate tears down the client,
 * deletes cache folders and saves the configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Globalization;
using System.Text;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using A;
using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using MobileTrans.UI;
using Product.Registration;
using Product.Registration.Manager;
using Product.Sparkle;
using Syromex.CBS;
using Product.Helper;

namespace MobileTrans
{
    /// <summary>
    /// Exposes the class to the Objective-C runtime under this name, so that Cocoa can create it
    /// and send it the exported selectors below.
    /// </summary>
    [Register ("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Holds the license state. FinishedLaunching creates it in SetupRegistration, and
        /// ResetupRegistration replaces it after a failed online check. Readers test for null
        /// before using it.
        /// </summary>
        private IMRegisterMgr registerManager;
        private RegisterCtl registerController;
        private SUUpdater updater;
        private WSHPHelper helper;
        /// <summary>
        /// Created in SetupUserInterface. Until then it is null, which is why UpdateMainWindowTitle
        /// and several menu actions check it first.
        /// </summary>
        private Transface transUI;
        private MobileTransController transController;
        private MobileTransDataCollect collector;
        /// <summary>
        /// Set once by initConfig. InitLog reads its Logger section, so logging cannot start before
        /// initConfig has run.
        /// </summary>
        public static ZalrelinConfig Config;
        private MainController mainCtrl;
        /// <summary>
        /// Guards IniatializeMaincontrol so that mainCtrl.InitializeComponent runs at most once,
        /// whether it is reached from FinishedLaunching or from the register window closing.
        /// </summary>
        private bool hasIntializeMainController;

        #region UI public callback
        public AppDelegate()
        {
        }

        /// <summary>
        /// FinishedLaunching resets this to false. The Order and Register menu actions read it to
        /// choose between the "after copy" and "before copy" placements they report to the
        /// collector.
        /// </summary>
        public bool IsCopyBtnClicked
        {
            get;
            set;
        }

        public RegisterCtl Register
        {
            get
            {
                return this.registerController;
            }
        }
        #endregion

        public override void WillFinishLaunching(NSNotification notification)
        {
            // Runs before FinishedLaunching, so the single-instance check happens before any
            // configuration, logging or UI is set up.
            TransUtils.RunOneInstance();
        }

        // This method is invoked when the application has loaded and is ready to run. In this 
        // method you should instantiate the window, load the UI into it and then make the window
        // visible.
        public override void FinishedLaunching (NSObject notification)
        {
            // Starts uninitialized on every launch. Whichever branch below runs first then sets it
            // through IniatializeMaincontrol.
            this.hasIntializeMainController = false;

            // Relabels and localizes the menu before anything else. It needs only the bundle, not
            // the configuration or the UI.
            CustomizeMainMenu ();



            // The steps below run in order. checkMobileTransferAdb and checkMobileGoAdb need
            // ZalrelinConfig.AppPath, which initConfig sets. InitLog reads Config.Logger, so it must follow initConfig.
            // SetupHelper reads registerManager, so SetupRegistration must come first.
            TunesUtils.CloseiTunesAutoSync ();

            initConfig();

            checkMobileTransferAdb();

            InitLog();

            checkMobileGoAdb();

            SetupRegistration ();
            SetupUpdater ();
            SetupHelper ();
            SetupUserInterface ();



            // ConnectWindow exists only after SetupUserInterface has run, so these lines must stay
            // after the setup calls above.
            this.transUI.ConnectWindow.Center ();
            this.transUI.ConnectWindow.MakeKeyAndOrderFront (this);
            // Gives the registration controller the window it should attach its sheet to. This
            // must be set before ShowRegisterSheet runs in the branch below.
            this.registerController.FirstWindow = this.transUI.ConnectWindow;
            CheckUp.runCrashReporter ();

            // transUI is now set, so the title reflects trial or registered state from the first
            // frame.
            UpdateMainWindowTitle ();
            // Unregistered path: records where the register and buy prompts came from, then shows
            // the sheet. The main controller stays uninitialized until RegisterWindowWillClose
            // fires, so the main UI is built only after the sheet closes.
            if(!IsRegistered ()){

                SetRegisterPlace (FunctionOrderFrontPlace.kFunctionOrderFrontPlace_GetStarted);
                SetBuyPlace (FunctionOrderFrontPlace.kFunctionOrderFrontPlace_GetStarted);

                this.registerController.RegWnd.WillClose += new EventHandler (RegisterWindowWillClose);
                this.registerController.ShowRegisterSheet (this);
            }else{
                // Registered path: the online check is queued on another thread and returns at
                // once, so initialization here does not wait for its result.
                VerifyRegistration (CBSRegCheckType.RcCheckOnStart);
                if(!this.hasIntializeMainController)
                {
                    IniatializeMaincontrol ();
                }
            }
            IsCopyBtnClicked = false;
        }

        public bool IsRegistered ()
        {
            // Returns false when the manager has not been created yet. Callers therefore need no
            // null check of their own.
            return this.registerManager != null && this.registerManager.IsRegistered ();
        }

        /// <summary>
        /// Returns null rather than an empty string when no manager exists. Callers must handle
        /// null.
        /// </summary>
        public string RegEmmail()
        {
            if (this.registerManager != null) {
                return this.registerManager.RegEmail ();
            }
            return null;
        }


        /// <summary>
        /// Subscribed in FinishedLaunching only for unregistered launches. It builds the main UI at
        /// most once, and refreshes the title in case the user registered in the sheet.
        /// </summary>
        public void RegisterWindowWillClose (object sender, EventArgs e)
        {
            if(!this.hasIntializeMainController)
            {
                IniatializeMaincontrol ();
            }
            UpdateMainWindowTitle ();
        }

        /// <summary>
        /// Invoked through the "RegistrationDidChangeNotification" observer added in
        /// SetupRegistration. A new registration triggers an online check typed rCheckOnRegister,
        /// while a change to unregistered only updates the title.
        /// </summary>
        public void RegistrationDidChanged (NSNotification notification)
        {
            UpdateMainWindowTitle ();
            if (IsRegistered ()) {
                VerifyRegistration (CBSRegCheckType.rCheckOnRegister);
            }
        }

        /// <summary>
        /// Passes the check type as an NSNumber because PerformSelector can carry only an NSObject
        /// argument. With waitUntilDone false this returns immediately, and _VerifyInItOwnThread
        /// runs on the thread that transUI.RegistVerifyThread returns.
        /// </summary>
        private void VerifyRegistration (CBSRegCheckType nType)
        {
            this.PerformSelector (new Selector ("_VerifyInItOwnThread:"), this.transUI.RegistVerifyThread (), new NSNumber ((int)nType), false);
        }

        [Export("_VerifyInItOwnThread:")]
        private void _VerifyInItOwnThread (NSNumber type)
        {
            // Converts the boxed value back into the CBSRegCheckType enum chosen by
            // VerifyRegistration.
            CBSRegCheckType iType = (CBSRegCheckType)type.IntValue;
            string appid = NSBundle.MainBundle.ObjectForInfoDictionary ("PID").ToString ();
            string appVersion = NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleVersion").ToString();
            string email = null;

            if (this.registerManager != null) {
                // Accepts the manager's email when the manager reports registered. It also accepts
                // it when the manager still holds both an email and a serial, for example during a
                // check right after entry.
                if (this.registerManager.IsRegistered () || (this.registerManager.RegEmail () != null && this.registerManager.RegSN () != null)) {
                    email = this.registerManager.RegEmail ();
                }
            }
            // Falls back to the email stored in user defaults, but only if non-empty "RegInfo"
            // data sits beside it. An email without that data is discarded.
            if (email == null) {
				email = NSUserDefaults.StandardUserDefaults.StringForKey ("RegEmail");
				NSData nsdata = NSUserDefaults.StandardUserDefaults.DataForKey ("RegInfo");
				if(nsdata == null || nsdata.Length == 0){
					email = null;
				}
            }

            // RegCheck always receives a string. When no email is found the check runs with an
            // empty one rather than null.
            if (email == null) {
                email = String.Empty;
            }

            helper.RegCheck (appid, appVersion, email, "en_us", iType);
        }

        public void RegistVerifyDidFinish (CBSRegCheckResult result, string message)
        {
            // rOK refreshes the email known to the helper. rWarning only shows a warning. rError
            // removes both stored defaults keys, rebuilds the manager with an empty state, clears
            // the helper's email and shows a warning with the true flag. The title is refreshed in
            // every case.
            if (result == CBSRegCheckResult.rOK) {
                if (IsRegistered ()) {
                    helper.LocalRegisterEmail (this.registerManager.RegEmail ());
                }
            } else if (result == CBSRegCheckResult.rWarning) {
                TransUtils.WarnRegistration (message, false);
            } else if (result == CBSRegCheckResult.rError) {
                NSUserDefaults.StandardUserDefaults.RemoveObject ("RegEmail");
				NSUserDefaults.StandardUserDefaults.RemoveObject ("RegInfo");
                NSUserDefaults.ResetStandardUserDefaults();
                // A fresh IMRegisterMgr loads only the public key, so IsRegistered then reports
                // false and the title turns to trial on the line below.
                ResetupRegistration ();
                helper.LocalRegisterEmail (string.Empty);
                TransUtils.WarnRegistration (message, true);
            }
            UpdateMainWindowTitle ();
        }

        /// <summary>
        /// Does nothing before SetupUserInterface has created transUI. For an unregistered copy,
        /// the display name and the localized "(Trial)" are joined with no separator, so a name "X"
        /// becomes "X(Trial)" when the localization has no leading space.
        /// </summary>
        public void UpdateMainWindowTitle ()
        {
            if (this.transUI != null) {
                if (!IsRegistered ()) {
                    this.transUI.ConnectWindow.Title = String.Format ("{0}{1}", NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleDisplayName"), NSBundle.MainBundle.LocalizedString("(Trial)",null));
                } else {
                    this.transUI.ConnectWindow.Title = (string)(NSString)NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleDisplayName");
                }
            }
        }

        /// <summary>
        /// mainCtrl must already exist, which SetupUserInterface guarantees. Setting the flag after
        /// the call makes repeated calls no-ops.
        /// </summary>
        void IniatializeMaincontrol()
        {
            if(this.hasIntializeMainController == false)
            {
                mainCtrl.InitializeComponent (this.transUI);
            }
            this.hasIntializeMainController = true;
        }

        [Export("RegistWndDidEndSheet:returnCode:contextInfo:")]
        public void RegistWndDidEndSheet (NSWindow sheet, int retCode, nint contextInfo)
        {
            // Ends the modal session that the sheet ran in, so control returns to the caller that
            // started it.
            NSApplication.SharedApplication.StopModal ();
        }


        // This method is invoked when the application is about to quit.
        public override void WillTerminate (NSNotification notification)
        {
            // Shutdown order: the client is uninitialized first, then the converter output,
            // transfer cache and iOS cache folders are deleted. The config file is saved and power
            // saving is re-enabled. The helper, if started, is stopped last.
            ProductClient.Unitialize ();
            CleanupCacheFolder (ZalrelinConfig.AppConfig.Converter.OutputDir);
            CleanupCacheFolder (ZalrelinConfig.AppConfig.WorkingDirectory.TransferCachePath);
            CleanupCacheFolder (ZalrelinConfig.AppConfig.WorkingDirectory.iOSCachePath);
            IniConfig.saveConfigFile ();
            TransferUtils.EnabledPowersave (true);
            if (this.helper != null) {
                this.helper.StopHelper ();
            }
        }

        public void ProcessTrialRegistWndSheet ()
        {
            // Refreshes the register controller's state before its window is handed to the main
            // controller for display.
            this.Register.UpdateState ();
            this.mainCtrl.ShowTrialRegistWindow (this.Register.RegWnd);
        }


        #region Helper

        private void SetupRegistration ()
        {
            // Loads the bundle's "PubKey" Info.plist entry as the manager's key. The controller
            // then uses the manager as its delegate for license decisions.
            this.registerManager = new IMRegisterMgr ();
            NSObject pubKey = NSBundle.MainBundle.ObjectForInfoDictionary ("PubKey");
            this.registerManager.LoadKey (pubKey.ToString (), String.Empty);
            this.registerController = new RegisterCtl ();
            this.registerController.Delegate = this.registerManager;
            // Registers RegistrationDidChanged for every later registration change. It is added
            // only here, not in ResetupRegistration.
            NSNotificationCenter.DefaultCenter.AddObserver ("RegistrationDidChangeNotification", RegistrationDidChanged);
        }

        /// <summary>
        /// Replaces only the manager. The existing controller and its window are kept and pointed
        /// at the new manager.
        /// </summary>
        private void ResetupRegistration ()
        {
            this.registerManager = null;
            this.registerManager = new IMRegisterMgr ();
            NSObject pubKey = NSBundle.MainBundle.ObjectForInfoDictionary ("PubKey");
            this.registerManager.LoadKey (pubKey.ToString (), String.Empty);
            this.registerController.Delegate = this.registerManager;
        }

        private void SetupUpdater ()
        {
            // The delegate is this class, which receives the exported updater callbacks below.
            this.updater = new SUUpdater ();
            this.updater.Delegate = this;
            this.updater.AutomaticallyChecksForUpdates = true;
            // The interval is in seconds: 24 * 60 * 60 = 86400, one automatic check per day.
            this.updater.UpdateCheckInterval = 24 * 60 * 60;
        }

        /// <summary>
        /// Sparkle calls this before installing an update, giving TransUtils a chance to save state
        /// first.
        /// </summary>
        [Export("updater:willInstallUpdate:")]
        void UpdaterWillInstallApplication(SUUpdater aUpdater, NSObject aItem)
        {
            TransUtils.AutoSaveUpdateReserve ();
        }

        /// <summary>
        /// Same save step as the install callback, taken when Sparkle is about to relaunch the app.
        /// </summary>
        [Export("updaterWillRelaunchApplication:")]
        void UpdaterWillRelaunchApplication(SUUpdater aUpdater)
        {
            TransUtils.AutoSaveUpdateReserve ();
        }

        /// <summary>
        /// Must run after SetupRegistration, because it reads registerManager to report the current
        /// email. ProductClient is bound to the helper here, before InitAppDataCollect starts
        /// sending statistics through it.
        /// </summary>
        private void SetupHelper ()
        {
            this.helper = new WSHPHelper ();
            // Reads the "PID" Info.plist entry. When the entry is missing, the fixed literal below
            // is used.
            string appid = (string)(NSString)NSBundle.MainBundle.InfoDictionary.ObjectForKey (NSString.FromObject ("PID"));
            if (appid == null) {
                appid = "<PRODUCT_ID>";
            }
            helper.DataCollectPID = appid;
            ProductClient.InitializeWithHelper (this.helper);
            helper.RegCheckDelegate = new HelperDelegate ();

            // The helper is started before any email is reported to it. An unregistered copy
            // reports an empty email rather than none.
            helper.StartHelper ();
            if (this.registerManager != null && this.registerManager.IsRegistered ()) {
                this.helper.LocalRegisterEmail (this.registerManager.RegEmail ());
            }else{
                this.helper.LocalRegisterEmail (String.Empty);
            }


            // inilized data collector
            InitAppDataCollect();
        }

        public void SetupUserInterface ()
        {
            // Builds the UI and wires it to its controllers. The transfer controller drives
            // mainCtrl, and the collector receives UI data-collection events. SetBuyPlace and
            // SetRegisterPlace need the collector, so they cannot run before this.
            this.transUI = new Transface ();
            this.mainCtrl = new MainController();
            this.transController = new MobileTransController (this.mainCtrl);
            this.collector = new MobileTransDataCollect ();
            this.transUI.Delegate = this.transController;
            this.transUI.CollectDelegate = this.collector;
        }


        public void SetBuyPlace(FunctionOrderFrontPlace place)
        {
            // Throws if called before SetupUserInterface, because collector is null until then.
            this.collector.BuyPlace = place;
        }

        public void SetRegisterPlace(FunctionOrderFrontPlace place)
        {
            this.collector.RegisterPlace = place;
        }
        #endregion

        #region Background Thread
        /// <summary>
        /// Deletes the directory recursively and silently ignores any failure. A missing or locked
        /// folder leaves the app to quit normally.
        /// </summary>
        private static void CleanupCacheFolder (string path)
        {
            try {
                if (Directory.Exists (path)) {
                    Directory.Delete (path, true);
                }
            } catch (Exception) {
            }
        }
        #endregion




        #region AppDataCollect
        /// <summary>
        /// Reads ZalrelinConfig.AppConfig, so it must run after initConfig. Each key records one start
        /// event for the usage statistics.
        /// </summary>
        void InitAppDataCollect()
        {
            //启动日期
            ProductClient.AutoCreatedIncreaseDataCollect("RunDate", DateTime.Now.ToString("yyyyMMdd"));

            //星期几启动
            ProductClient.AutoCreatedIncreaseDataCollect("RunWeek", DateTime.Today.DayOfWeek.ToString());

            //什么时间启动（小时）
            ProductClient.AutoCreatedIncreaseDataCollect("RunHour", DateTime.Now.ToString("HH"));

            //距上次启动时间
            DateTime lastDate=ZalrelinConfig.AppConfig.System.LastStartTime;
            // Both times come from the stored system section of the configuration. LastStartTime
            // is advanced at the end of this method.
            DateTime currentDate=ZalrelinConfig.AppConfig.System.CurrentStartTime;
            // .Days counts whole days and drops the rest. For example, 36 hours between starts
            // gives 1, and 20 hours gives 0.
            int lastTime=(currentDate-lastDate).Days;
            ProductClient.AutoCreatedIncreaseDataCollect("LastRunTime", lastTime.ToString());

            //上次使用时间
            ProductClient.AutoCreatedIncreaseDataCollect("LastRunDate", lastDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));

            //启动年周
            ProductClient.AutoCreatedIncreaseDataCollect("RunYearWeek", String.Format("{0}W{1}", DateTime.Today.ToString("yyyy"), WeekOfYear(DateTime.Today)));

            //启动年周
            if(!ZalrelinConfig.AppConfig.System.IsFirstStart)
            {
                // Counted only when the configuration marks this as not the first start. It
                // separates returning users from first-time ones in the same year-week key.
                ProductClient.AutoCreatedIncreaseDataCollect("RunYearWeekOld", String.Format("{0}W{1}", DateTime.Today.ToString("yyyy"), WeekOfYear(DateTime.Today)));
            }

            //启动累计次数
            int runCount = ZalrelinConfig.AppConfig.System.RunTimeCount;
            // The incremented count is written back at once, so each launch adds exactly one.
            runCount++;
            ZalrelinConfig.AppConfig.System.RunTimeCount = runCount;
            // Maps the count to one bucket. 1 matches no branch, 2 gives RunTime2, 4 gives
            // RunTime3_5, 6 gives RunTime5_10, 15 gives RunTime11_20, 25 gives RunTime21_30 and 31
            // or more gives RunTime30_above.
            if (runCount == 2)
            {
                ProductClient.CommIncreaseDataCollect("RunTimeCountTotal", "RunTime2");
            }
            else if (runCount > 2 && runCount < 6)
            {
                ProductClient.CommIncreaseDataCollect("RunTimeCountTotal", "RunTime3_5");
            }
            else if (runCount > 5 && runCount < 11)
            {
                ProductClient.CommIncreaseDataCollect("RunTimeCountTotal", "RunTime5_10");
            }
            else if (runCount > 10 && runCount < 21)
            {
                ProductClient.CommIncreaseDataCollect("RunTimeCountTotal", "RunTime11_20");
            }
            else if (runCount > 20 && runCount < 31)
            {
                ProductClient.CommIncreaseDataCollect("RunTimeCountTotal", "RunTime21_30");
            }
            else if (runCount > 30)
            {
                ProductClient.CommIncreaseDataCollect("RunTimeCountTotal", "RunTime30_above");
            }

            // Records the exact count as well as the bucket chosen above.
            ProductClient.AutoCreatedIncreaseDataCollect("RunTimeCount", runCount.ToString());
            //调整启动时间
            ZalrelinConfig.AppConfig.System.LastStartTime = ZalrelinConfig.AppConfig.System.CurrentStartTime;

            //iTunes 版本号
            NSDictionary nsd = new NSDictionary("/Applications/iTunes.app/Contents/version.plist");
            // Reads CFBundleVersion from a fixed application's version.plist. The statistic is
            // sent only when that value is non-empty.
            string iTunesVersion = (string)(NSString)nsd.ObjectForKey((NSString)"CFBundleVersion");
            if(!String.IsNullOrEmpty(iTunesVersion))
            {
                ProductClient.AutoCreatedIncreaseDataCollect("iTunesVersion", iTunesVersion);
            }

        }

        /// <summary>
        /// Computes a week number with Monday as the first day. i is the weekday of January 1,
        /// where Sunday is 0 and Monday is 1. For a year starting on Monday, January 1 gives
        /// (1+1-2)/7+1 = 1, January 7 gives (7+1-2)/7+1 = 1, and January 8 gives (8+1-2)/7+1 = 2.
        /// </summary>
        int WeekOfYear(DateTime dt)
        {
            string tempDT=dt.Year.ToString() + "-01-01";
            DateTime dtFrom = Convert.ToDateTime(tempDT);
            int i = (int)dtFrom.DayOfWeek;
            int n=(dt.DayOfYear+i-2)/7+1; //以周一为一周的开始 星期天为结束
            return n;
        }

        #endregion

        #region Debug


        /// <summary>
        /// Shows the transfer window with sample data from TestTaskProgress, without a real device.
        /// </summary>
        public void RunUITester ()
        {

            this.transUI.TransferWindow.MakeKeyAndOrderFront (this);

            TestTaskProgress ();

        }

        /// <summary>
        /// Pushes fixed names, an icon, states and a progress value into the connect UI to exercise
        /// its display paths.
        /// </summary>
        public void TestDeviceConnect ()
        {
            this.transUI.ChangeMobileName (MobileIdentifier.kMobileIdentifier_Source, "source name");
            this.transUI.ChangeMobileName (MobileIdentifier.kMobileIdentifier_Target, "target name");

            this.transUI.ChangeMobileIcon (MobileIdentifier.kMobileIdentifier_Source, NSImage.ImageNamed ("iphone4"));

            this.transUI.ChangeMobileState (MobileIdentifier.kMobileIdentifier_Source, MobileState.kMobileState_Connecting);
            this.transUI.ChangeMobileState (MobileIdentifier.kMobileIdentifier_Target, MobileState.kMobileState_Connecting);
            this.transUI.ChangeMobileConnectProgress (MobileIdentifier.kMobileIdentifier_Target, 0.3f);
            this.transUI.ChangeMobileState (MobileIdentifier.kMobileIdentifier_Source, MobileState.kMobileState_ConnectFailed);
            this.transUI.ChangeMobileState (MobileIdentifier.kMobileIdentifier_Target, MobileState.kMobileState_ConnectSucceed);
            this.transUI.ChangeMobieConnectCount (3);
        }

        /// <summary>
        /// Sets each content category to a different state and count, so every content-list
        /// appearance can be checked at once.
        /// </summary>
        public void TestTransferContent ()
        {
            this.transUI.SetContentState (TransferContent.kTransferContent_Contacts,TransferContentState.kTransferContentState_Welcome);
            this.transUI.SetContentState (TransferContent.kTransferContent_Picture,TransferContentState.kTransferContentState_Loading);
            this.transUI.SetContentState (TransferContent.kTransferContent_SMS,TransferContentState.kTransferContentState_LoadFailed);
            this.transUI.SetContentState (TransferContent.kTransferContent_Calllog,TransferContentState.kTransferContentState_LoadSucceed);
            this.transUI.SetContentState (TransferContent.kTransferContent_Music,TransferContentState.kTransferContentState_LoadSucceed);
            this.transUI.SetContentItemCount (TransferContent.kTransferContent_Music,31);
            this.transUI.SetContentState (TransferContent.kTransferContent_Video,TransferContentState.kTransferContentState_LoadSucceed);
            this.transUI.SetContentState (TransferContent.kTransferContent_Application,TransferContentState.kTransferContentState_LoadSucceed);
            this.transUI.SetContentItemCount (TransferContent.kTransferContent_Video,25);
            this.transUI.SetContentItemCount (TransferContent.kTransferContent_Application,15);
            this.transUI.SetContentEnable (TransferContent.kTransferContent_Video,false);
            this.transUI.SetContentEnable (TransferContent.kTransferContent_Application,true);
            this.transUI.SetContentChecked (TransferContent.kTransferContent_Application,true);
        }

        /// <summary>
        /// The third argument of AddTransferTask matches the first argument of an earlier
        /// AddTransferGroup (1, 16 or 2), so each task belongs to that group. Task 2000 moves from
        /// transferring to succeeded, and group 16 is then marked finished.
        /// </summary>
        public void TestTaskProgress ()
        {
            this.transUI.TransferWillStart ();

            this.transUI.AddTransferGroup (1, TransferContent.kTransferContent_Contacts, 1);

            this.transUI.AddTransferTask (1000, "张三1", 1);
            this.transUI.AddTransferTask (1001, "张三2", 1);
            this.transUI.AddTransferTask (1002, "张三3", 1);
            this.transUI.AddTransferTask (1003, "张三4", 1);
            this.transUI.AddTransferTask (1004, "张三5", 1);
            this.transUI.AddTransferTask (1005, "张三6", 1);

            this.transUI.AddTransferGroup (16, TransferContent.kTransferContent_Music, 2);

            this.transUI.AddTransferTask (2000, "a.png", 16);
            this.transUI.AddTransferTask (2001, "风.jpg", 16);

            this.transUI.AddTransferGroup (2, TransferContent.kTransferContent_Picture, 2);
            this.transUI.AddTransferTask (3000, "去哪", 2);
            this.transUI.AddTransferTask (3001, "home1", 2);
            this.transUI.AddTransferTask (3002, "home2", 2);
            this.transUI.AddTransferTask (3003, "home3", 2);
            this.transUI.AddTransferTask (3004, "home4", 2);
            this.transUI.AddTransferTask (3005, "home5", 2);
            this.transUI.AddTransferTask (3006, "home6", 2);
            this.transUI.AddTransferTask (3007, "home7", 2);
            this.transUI.AddTransferTask (3008, "home8", 2);

            this.transUI.TransferDidStart ();
            this.transUI.TransferWindow.MakeKeyAndOrderFront (this);
            this.transUI.SetTransferProgress (0.5f);
            this.transUI.SetTaskState (1000, TransferTaskState.kTransferTaskState_Waiting);
            this.transUI.SetTaskState (2000, TransferTaskState.kTransferTaskState_Transfering);
            this.transUI.SetTaskState (2001, TransferTaskState.kTransferTaskState_TransferSucceed);
            this.transUI.SetTaskState (3000, TransferTaskState.kTransferTaskState_TransferFailed);
            this.transUI.SetTaskProgress (2000, 0.32f);
            this.transUI.SetTaskState (2000, TransferTaskState.kTransferTaskState_TransferSucceed);
            this.transUI.SetGroupState (16, TransferGroupState.kTransferGroupState_Finished);
        }

        /// <summary>
        /// Sends one sample event of each collection type through the helper.
        /// </summary>
        void TestDataCollect ()
        {
            helper.CommIncreaseDataCollect ("commTarget", "commKey");
            helper.AutoCreatedIncreaseDataCollect ("autoTarget", "autoKey");
            helper.CustomStringDataCollect ("customStringTarget", "1.22 is good day!");
        }
        #endregion

        #region Test

        /// <summary>
        /// Toggles the sync setting in both directions from its current state and prints the state
        /// after each step, ending where it started.
        /// </summary>
        void TestTunesUtil ()
        {
            bool auto_sync_opened = TunesUtils.IsiTunesAutoSyncOpened ();
            Console.WriteLine (String.Format ("iTunes is auto sync :{0}", auto_sync_opened));
            if (auto_sync_opened) {
                //Close
                TunesUtils.CloseiTunesAutoSync ();
                auto_sync_opened = TunesUtils.IsiTunesAutoSyncOpened ();
                Console.WriteLine (String.Format ("iTunes is auto sync :{0} (should close)", auto_sync_opened));
                //Open
                TunesUtils.OpeniTunesAutoSync ();
                auto_sync_opened = TunesUtils.IsiTunesAutoSyncOpened ();
                Console.WriteLine (String.Format ("iTunes is auto sync :{0} (should open)", auto_sync_opened));
            } else {
                //Open
                TunesUtils.OpeniTunesAutoSync ();
                auto_sync_opened = TunesUtils.IsiTunesAutoSyncOpened ();
                Console.WriteLine (String.Format ("iTunes is auto sync :{0} (should open)", auto_sync_opened));
                //Close
                TunesUtils.CloseiTunesAutoSync ();
                auto_sync_opened = TunesUtils.IsiTunesAutoSyncOpened ();
                Console.WriteLine (String.Format ("iTunes is auto sync :{0} (should close)", auto_sync_opened));
            }
        }
        #endregion

        /// <summary>
        /// Returning true makes closing the last window quit the app. The crash reporter is stopped
        /// first.
        /// </summary>
        public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
        {
            CheckUp.stopCrashReporter ();
            return true;
        }

        #region Lot
        /// <summary>
        /// Deletes the file only when it is strictly larger than fileSize. An empty name or a
        /// missing file is skipped, and errors are swallowed.
        /// </summary>
        private static void DeleteLogFile (string fileName, long fileSize)
        {
            if ((fileName.Length > 0) && File.Exists (fileName)) {
                try {
                    FileInfo fi = new FileInfo (fileName);
                    long len = fi.Length;
                    if (len > fileSize) {
                        File.Delete (fileName);
                    }
                } catch {
                }
            }
        }

        /// <summary>
        /// Calls GetDirectoryName three times on the base directory to climb the bundle tree. A
        /// trailing separator counts as an empty final segment, so the first call then only removes
        /// that separator.
        /// </summary>
        public static string CocoaLogPath ()
        {
            //获取Library路径
            String path = AppDomain.CurrentDomain.BaseDirectory;

            int i;
            for (i = 0; i < 3; i++) {
                path = Path.GetDirectoryName (path);
            }
            return Path.Combine (path, "iMobileDevice.log");
        }

        /// <summary>
        /// Names the log after the last segment of MyAppDataPath, without extension. For example, a
        /// folder ".../Foo" gives ".../Foo/Foo.log".
        /// </summary>
        public static string TransLowLogPath ()
        {
            string debug_key = Path.GetFileNameWithoutExtension (ZalrelinConfig.MyAppDataPath);
            return Path.Combine (ZalrelinConfig.MyAppDataPath, debug_key + ".log");
        }

        public void ForceReload ()
        {
            // Delegates to mainCtrl, so it must not be called before SetupUserInterface.
            this.mainCtrl.ForceReloadDevice ();
        }

        /// <summary>
        /// Uses a 3 * 1024 * 1024 = 3,145,728 byte limit, so a larger log is deleted at launch and
        /// a new one started. Default listeners are cleared unless the Logger config enables them.
        /// The file listener is added afterwards, so logging to the file continues either way.
        /// </summary>
        private static void InitLog ()
        {
            String logFile = TransLowLogPath ();
            DeleteLogFile (logFile, (long)3 * 1024 * 1024);
            if (!Config.Logger.DebugView) {
                Debug.Listeners.Clear ();
            }
            if (!Config.Logger.TraceView) {
                Trace.Listeners.Clear ();
            }
            // AutoFlush writes each trace line immediately, so the log is complete even if the app
            // exits abruptly.
            Trace.AutoFlush = true;
            TextWriterTraceListener listener = new TextWriterTraceListener (logFile);
            listener.TraceOutputOptions = listener.TraceOutputOptions | TraceOptions.DateTime;
            Trace.Listeners.Add (listener);

            PhoneTransferTrace.Log (String.Format ("Program.Start Product={0}, Version={1}", MyApp.ProductName, "3.0.0"));
        }
        #endregion

        /// <summary>
        /// Returns the hash as lowercase hex, two characters per byte, 32 characters in all; a byte
        /// 0x0A becomes "0a". Any failure, such as a missing file, returns an empty string.
        /// </summary>
        private string GetMD5HashFromFile(string fileName)
        {
            try
            {
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
  
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetMD5HashFromFile() fail,error:" + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the parent of the ApplicationData folder as the base for another application's
        /// Application Support folder. Its adb is replaced with the bundled one only when the
        /// hashes differ. If no adb exists there, nothing is copied.
        /// </summary>
        private void checkMobileGoAdb(){
            string ApplicationSupportFolder = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData);
            ApplicationSupportFolder = System.IO.Path.GetDirectoryName (ApplicationSupportFolder);

            string mobilegoAdbPath = System.IO.Path.Combine(new string[] {
                System.IO.Path.Combine (ApplicationSupportFolder, "Library/Application Support/syromex_mobilego/adb"),
            });
            if (NSFileManager.DefaultManager.FileExists(mobilegoAdbPath)) {
                string mobilegoAdbmd5 = GetMD5HashFromFile(mobilegoAdbPath);
                Console.WriteLine("mobilegoAdbmd5 : " + mobilegoAdbmd5);
                string thisAdbPath = System.IO.Path.Combine(ZalrelinConfig.AppPath, "adb");
                string thisAdbmd5 = GetMD5HashFromFile (thisAdbPath);
                Console.WriteLine("adbmd5 : " + thisAdbmd5);
                // A read failure on either side yields an empty hash, which counts as a mismatch
                // unless both reads fail.
                if (!mobilegoAdbmd5.Equals(thisAdbmd5)) {
                    NSError error;
                    NSFileManager.DefaultManager.Remove (mobilegoAdbPath, out error);
                    NSFileManager.DefaultManager.Copy (thisAdbPath, mobilegoAdbPath, out error);
                }

            }
        }

        /// <summary>
        /// Keeps the MobileTrans Application Support copy of adb identical to the bundled one. The
        /// copy is refreshed when the hashes differ and created when it is missing.
        /// ZalrelinConfig.AppPath must already be set by initConfig.
        /// </summary>
        private void checkMobileTransferAdb(){
            string ApplicationSupportFolder = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData);
            ApplicationSupportFolder = System.IO.Path.GetDirectoryName (ApplicationSupportFolder);
            string mobileTransAdbPath = System.IO.Path.Combine(new string[] {
                System.IO.Path.Combine (ApplicationSupportFolder, "Library/Application Support/MobileTrans/adb"),
            });
            string thisAdbPath = System.IO.Path.Combine(ZalrelinConfig.AppPath, "adb");
            if (NSFileManager.DefaultManager.FileExists(mobileTransAdbPath)) {
                string mobileTransAdbmd5 = GetMD5HashFromFile(mobileTransAdbPath);
                Console.WriteLine("mobileTransAdbmd5 : " + mobileTransAdbmd5);
                string thisAdbmd5 = GetMD5HashFromFile (thisAdbPath);
                Console.WriteLine("thisAdbmd5 : " + thisAdbmd5);
                if (!mobileTransAdbmd5.Equals(thisAdbmd5)) {
                    NSError error;
                    NSFileManager.DefaultManager.Remove (mobileTransAdbPath, out error);
                    NSFileManager.DefaultManager.Copy (thisAdbPath, mobileTransAdbPath, out error);
                }

            } else {
                NSError error;
                NSFileManager.DefaultManager.Copy (thisAdbPath, mobileTransAdbPath, out error);
            }
        }

        /// <summary>
        /// AppPath is set to the bundle's resource folder first, because the adb checks build their
        /// source path from it.
        /// </summary>
        private void initConfig(){
            ZalrelinConfig.AppPath = NSBundle.MainBundle.ResourcePath;
            NSFileManager.DefaultManager.CreateDirectory (ZalrelinConfig.MyAppDataPath, true, null);
            string sourceCfgFile = NSBundle.MainBundle.PathForResource ("IniConfig", "xml");
            string cfgFile = ZalrelinConfig.MyAppDataPath + "/IniConfig.xml";
            // The bundled default is copied only when no user copy exists, so settings saved by
            // IniConfig.saveConfigFile persist across launches.
            if (!NSFileManager.DefaultManager.FileExists(cfgFile)) {
                NSError error;
                NSFileManager.DefaultManager.Copy (sourceCfgFile, cfgFile, out error);
            }
            Config = new ZalrelinConfig(cfgFile, SwitchNames.MasterSwitch, 1125, "moblieTransferMac");
            // Config and ZalrelinConfig.AppConfig point to the same object. Later code reads it through
            // either one.
            ZalrelinConfig.AppConfig = Config;
        }

        /// <summary>
        /// Searches depth first and returns the first match. Items with a submenu are searched
        /// through, not matched themselves. A null target matches any target, and only the action
        /// selector is compared. Returns null when nothing matches.
        /// </summary>
        NSMenuItem FindMenuItem (NSMenu menu, NSObject target, Selector actionSelector)
        {
            foreach (var menuItem in menu.ItemArray()) {
                if (!menuItem.HasSubmenu) {
                    if (menuItem.Target == target || target == null) {
                        if (menuItem.Action == actionSelector) {
                            return menuItem;
                        }
                    }
                } else {
                    var status = FindMenuItem (menuItem.Submenu, target, actionSelector);
                    if (status != null) {
                        return status;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the menu tree recursively and replaces every menu and item title with its
        /// localized string from the main bundle.
        /// </summary>
        private void localizeMenu(NSMenu menu)
        {
            if (menu.Title != null)
                menu.Title = NSBundle.MainBundle.LocalizedString (menu.Title, null);
            for(int idx = 0; idx < menu.Count; idx++)
            {
                NSMenuItem menuItem = menu.ItemAt(idx);
                menuItem.Title = NSBundle.MainBundle.LocalizedString (menuItem.Title, null);
                if (menuItem.HasSubmenu)
                    localizeMenu (menuItem.Submenu);
            }
        }

        void CustomizeMainMenu ()
        {
            NSString appName = (NSString)NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleDisplayName");


            // These lookups return null when the selector is absent from the menu. Setting their
            // titles below then throws.
            var aboutItem = FindMenuItem (NSApplication.SharedApplication.MainMenu, this, new Selector ("clickAboutMenuItem:"));
            var hideItem = FindMenuItem (NSApplication.SharedApplication.MainMenu, null, new Selector ("hide:"));
            var quitItem = FindMenuItem (NSApplication.SharedApplication.MainMenu, NSApplication.SharedApplication, new Selector ("terminate:"));

            aboutItem.Title = String.Format(NSBundle.MainBundle.LocalizedString ("About {0}", null), appName);
            hideItem.Title = String.Format(NSBundle.MainBundle.LocalizedString ("Hide {0}", null), appName);
            quitItem.Title = String.Format(NSBundle.MainBundle.LocalizedString ("Quit {0}", null), appName);

            // Runs after the three formatted titles are set, so those formatted titles are also
            // passed through LocalizedString as keys.
            localizeMenu (NSApplication.SharedApplication.MainMenu);
            var liveChatItem = FindMenuItem (NSApplication.SharedApplication.MainMenu, this, new Selector ("clickLiveChatMenuItem:"));
            string appId = NSBundle.MainBundle.ObjectForInfoDictionary ("PID").ToString ();
            // The live chat item is hidden unless the PID equals the same literal that SetupHelper
            // uses as its fallback.
            if (appId != null && liveChatItem != null && !appId.Equals ("<PRODUCT_ID>")) {
                liveChatItem.Hidden = true;
            }
            // The first top-level menu and its submenu are titled with the display name.
            NSApplication.SharedApplication.MainMenu.ItemAt (0).Title = appName.ToString();
            NSApplication.SharedApplication.MainMenu.ItemAt (0).Submenu.Title = appName.ToString();

        }

        /// <summary>
        /// Looks up strKey in Info.plist and opens it as a URL. Nothing happens when the key is
        /// absent.
        /// </summary>
        public void OpenProductURL (string strKey)
        {
            NSString str = (NSString)NSBundle.MainBundle.ObjectForInfoDictionary (strKey);
            if (str != (NSString)null) {
                NSUrl url = new NSUrl (str);
                if (url != null)
                {
                    NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl (str));
                }
            }
        }

        [Export("isAppstoreProduct")]
        //judge whether is app-store version
        public bool isAppstoreProduct ()
        {
            // Exported so Objective-C callers can ask for the distribution type. It always answers
            // false.
            return false;
        }

        [Export("commIncreaseDataCollect:key:")]
        public void commIncreaseDataCollect (nint val, nint key)
        {
        }

        [Export("autoCreatedIncreaseDataCollect:key:")]
        public void autoCreatedIncreaseDataCollect (nint val, nint key)
        {
        }

        [Action ("clickAboutMenuItem:")]
        //关于
        void clickAboutMenuItem (NSObject sender)
        {
            if (this.transUI != null) {
                this.transUI.ShowAboutPanel ();
            }
        }

        [Action ("clickBecomeTwitterFansMenuItem:")]
        //关注Twitter
        void clickBecomeTwitterFansMenuItem (NSObject sender)
        {
            OpenProductURL ("FollowUsOnTwitterURL");
        }

        [Action ("clickCheckUpdateMenuItem:")]
        //检查更新
        void clickCheckUpdateMenuItem (NSObject sender)
        {
            // Does nothing before SetupUpdater has run. State is saved before the manual check, as
            // in the updater callbacks.
            if (this.updater != null) {
                TransUtils.AutoSaveUpdateReserve ();
                this.updater.CheckForUpdates (sender);
            }
        }

        [Action ("clickFAQMenuItem:")]
        //FAQ
        void clickFAQMenuItem (NSObject sender)
        {
            if (this.registerController != null) {
                this.registerController.ClickSupportURL (sender);
            }
        }

        [Action ("clickFeedbackMenuItem:")]
        //反馈
        void clickFeedbackMenuItem (NSObject sender)
        {
            // Attaches the trace log and the Cocoa log paths. The user's email is passed only for
            // a registered copy; otherwise it is null.
            if (this.transUI != null) {
                NSMutableArray files = new NSMutableArray();
                string log = AppDelegate.TransLowLogPath();
                if(log != null)
                {
                    files.Add(new NSString(log));
                }
                string acLog = AppDelegate.CocoaLogPath();
                if(acLog != null)
                {
                    files.Add(new NSString(acLog));
                }
                string email = null;
                if(this.registerManager != null && registerManager.IsRegistered()){
                    email = registerManager.RegEmail();
                }
                this.transUI.InitializeFeedback (files,email);
                this.transUI.FeedbackWindow.MakeKeyAndOrderFront (sender);
            }
        }

        [Action ("clickLiveChatMenuItem:")]
        //联系关注Live talk
        void clickLiveChatMenuItem (NSObject sender)
        {
            // Records the consultation event before opening the chat page.
            ProductClient.CommIncreaseDataCollect("ConsultBeforeBuy","Consult_Regform");
            OpenProductURL ("LiveChatURL");
        }

        [Action ("clickOnlineHelpMenuItem:")]
        //在线帮助
        void clickOnlineHelpMenuItem (NSObject sender)
        {
            if (this.registerController != null) {
                this.registerController.ClickHelpOnlineURL (sender);
            }
        }

        [Action("clickOrderMenuItem:")]
        //Order MobileTrans for Mac
        void clickOrderMenuItem (NSObject sender)
        {
            if(this.registerController != null)
            {
                // Records whether the buy page was opened before or after the copy button was
                // used.
                if (IsCopyBtnClicked) {
                    SetBuyPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_MainMenuAfterCopy);
                }
                else {
                    SetBuyPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_MainMenuBeforeCopy);
                }
                this.registerController.ClickBuyURL (sender);
            }
        }

        [Action ("clickPreferencesMenuItem:")]
        //“MobileTrans”“偏好设置...”菜单
        void clickPreferencesMenuItem (NSObject sender)
        {
        }

        [Action("clickRegisterMenuItem:")]
        //Register
        void clickRegisterMenuItem (NSObject sender)
        {
            // Sets both placements from IsCopyBtnClicked, then shows the sheet. Unlike the other
            // register actions, registerController is not null-checked here.
            if (IsCopyBtnClicked)
            {
                SetBuyPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_MainMenuAfterCopy);
                SetRegisterPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_MainMenuAfterCopy);
            }
            else
            {
                SetBuyPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_MainMenuBeforeCopy);
                SetRegisterPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_MainMenuBeforeCopy);
            }
            this.registerController.ShowRegisterSheet (this);
        }

        [Action ("clickReviewMenuItem:")]
        //Review MobileTrans
        void clickReviewMenuItem (NSObject sender)
        {
            OpenProductURL ("ReviewProductURL");
        }

        [Action ("clickViewFacebookMenuItem:")]
        //浏览我们的Facebook
        void clickViewFacebookMenuItem (NSObject sender)
        {
            OpenProductURL ("ViewFacebookFanPageURL");
        }

        private void ReleaseDesignerOutlets ()
        {
        }

    }
}
