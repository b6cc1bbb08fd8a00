/*
 * Keeps the companion daemon app on an Android device in step with a local daemon package, and
 * lets callers query, install, upgrade, start, stop and uninstall it. Static fields shared by
 * every instance hold the local package path and its version. They are loaded when the first
 * manager is built and reloaded after a background download is applied. UpgradeDaemon reads the
 * device's daemon version through a session IQ query, compares it with the local package, and
 * installs the package either through adb in root mode or through the app manager. currentTask
 * holds whichever async operation is being waited on, so that CancelPendingTask can abort it.
 * Session messages in the confirmonphone namespace raise DaemonRequestRootPowerHandler.
 */
namespace AndroidApps {

using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.Net;

using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android;

/// <summary>
/// Manages the daemon app on an android device.
/// </summary>
internal class DaemonManager2 : IDaemonManager{
    /// <summary>
    /// Every operation goes through this device's session, adb helpers or app manager.
    /// </summary>
    private AndroidDevice device;

    /// <summary>
    /// Cached daemon version read from the device. It is filled by OnDaemonVersionResponse or by a
    /// successful install, and an empty versionName makes Version query the device again.
    /// </summary>
    private string versionName;
    private int versionCode;
    /// <summary>
    /// Set before each blocking wait and cleared after it, so CancelPendingTask only sees an
    /// operation that is still running.
    /// </summary>
    private IAsyncTask currentTask;
    private bool hasRootPower;

    /// <summary>
    /// Static, so all managers share one local package. LoadDaemonInfo sets it even when decoding
    /// fails, and then the version fields keep their earlier values (0 and null at first).
    /// </summary>
    private static string newDaemonPath; //new daemon path;
    private static int newDaemonVersionCode; //new daemon version code;
    private static string newDaemonVersionName; //new daemon version name;
    /// <summary>
    /// Set before the check is queued, so later RefreshLocalDaemon calls skip the server check.
    /// </summary>
    private static bool isUpdateCheckStarted;

    /// <summary>
    /// True when the daemon version code is above 324. UpgradeDaemon sets it.
    /// </summary>
    private bool isNewProtocol;

    public DaemonManager2(AndroidDevice device){
        this.device=device;

        ///find local daemon app..;
        if(string.IsNullOrEmpty(newDaemonPath)){
            // The downloaded-update path is tried first and the embedded LocalDaemonPath is the
            // fallback. This runs only while newDaemonPath is still empty.
            if(!LoadDaemonInfo(ZalrelinConfig.AppConfig.Drivers.AppDaemonPath)){
                LoadDaemonInfo(ZalrelinConfig.AppConfig.Drivers.LocalDaemonPath);
            }
        }

        // The XPath matches msg bodies whose ns attribute is confirmonphone.
        device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='confirmonphone']",new ReceivePacketHandler(this.OnConfirmOnPhoneMessage));
    }

    public string PackageName {
        get{return DaemonConfig.AppPackage;}
    }

    public int VersionCode
    {
        get {
            // Reading Version queries the device when versionName is empty, and that same response
            // also sets versionCode. The self-assignment only triggers that query.
            this.versionName = this.Version;
            return versionCode;
        }
        set { versionCode = value; }
    }

    public string Version
    {
        get {
            if (string.IsNullOrEmpty(versionName))
            {
                // Blocks for up to 20 seconds; the wait result is ignored. On timeout versionName
                // stays empty, so the next read queries again.
                IQPacket packet = new IQPacket(IQPacketType.get, new IQQuery("daemon"));

                IQResponseEventHandler responseEvent=new IQResponseEventHandler(this.OnDaemonVersionResponse);
                this.currentTask=device.Session.SendIQPacket(packet, responseEvent, false);
                bool isDone = this.currentTask.WaitDone(20  * 1000);
                currentTask = null;
            }
            return versionName;
        }
        set { versionName = value; }
    }

    public bool Exists {
         get {
             try {
                 // Probes by launching the stopDaemon activity. Any result other than NotExist
                 // counts as installed.
                 return AdbHelper.StartUp(device, DaemonConfig.AppPackage + "/.stopDaemon", device.DeviceInfo.PSN) != StartUpResult.NotExist;
             } catch (Exception) {
                 return true; //if error, treat as exists;
             }
         }
    }

    public bool HasRootPower{
        get{return hasRootPower;}
        internal set { hasRootPower = value; }
    }

    public bool IsNewProtocol{
        get{return isNewProtocol;}
    }

    private EventHandler daemonRequestRootPower;
    /// <summary>
    /// Lock-free add and remove: a new combined delegate is built and swapped in with
    /// CompareExchange. If another thread changed the field in between, the returned value differs
    /// from prev and the loop retries with it.
    /// </summary>
    public event EventHandler DaemonRequestRootPowerHandler
    {
        add{
            EventHandler handler = daemonRequestRootPower;
            EventHandler prev, current;
            do {
                prev=handler;
                current=(EventHandler)Delegate.Combine(prev,value);
                handler =System.Threading.Interlocked.CompareExchange(ref daemonRequestRootPower, current, prev);
            } while (handler!=prev);
        }
        remove {
            EventHandler handler = daemonRequestRootPower;
            EventHandler prev, current;
            do {
                prev=handler;
                current=(EventHandler)Delegate.Remove(prev,value);
                handler =System.Threading.Interlocked.CompareExchange(ref daemonRequestRootPower, current, prev);
            } while (handler!=prev);
        }
    }

    internal bool UninstallApp(bool keepData){
        // The session is released before adb touches the package, and the uninstall is waited on
        // for up to 60 seconds.
        device.ReleaseSession();

        IAsyncTask tempTask=AdbHelper.UnInstallApp(device, DaemonConfig.AppPackage, keepData, null , null);
        currentTask = tempTask;
        bool isOK=tempTask.WaitDone(60 * 1000);
        currentTask = null;
        return isOK;
    }

    /// <summary>
    /// install all packages;
    /// </summary>
    /// <returns></returns>
    internal bool InstallDaemonApp()
    {
        device.ReportConnectStep(ConnectionStep.UpdateDaemon);
        AppInstallTask installer=AdbHelper.InstallApp(
            device,
            newDaemonPath,
            AppInstallMedia.Memory, true, null ,null, null);

        currentTask=installer;
        bool isSuccess;
        // On success versionCode is set to the local package code. Because versionName is not
        // cleared, VersionCode then reports the new code without querying the device, unless
        // versionName was already empty.
        if (isSuccess=installer.WaitDone(60*1000)) {
            currentTask=null;

            ///we do here, because it maybe delay, current version may differ to UI info because the start operation could depend daemon, and it would install daemon again.
            versionCode=newDaemonVersionCode;
        }else{
            currentTask=null;
            // Only the DeviceNotExists error becomes an exception; every other failure just
            // returns false.
            if(installer.ErrorCode==(int)AndroidAppInstallErrorCode.DeviceNotExists){
                throw new DeviceNotFoundException(); ///why throw device not found exception? because may device is not found after install daemon. then start daemon would return not encough message. so if throw, it could cancel start operation.
            }
        }
        return isSuccess;
    }

    /// <summary>
    /// Completion callback for both install paths in UpgradeDaemon. On success it copies the local
    /// package version into the cached fields and the device info.
    /// </summary>
    private void OnDaemonInstallCompleted(object sender, SyncCompletedEventArgs e)
    {
        currentTask = null;

        /// set version for fix issue for java daemon app;
        if (e.Result == SyncResult.Success) {
            versionCode = newDaemonVersionCode;

            versionName = newDaemonVersionName;

            /// when update daemon version, should update daemon info to cache.
            this.device.DeviceInfo.DaemonVersion = newDaemonVersionName;
        }
    }

    /// <summary>
    /// load version info of local daemon app; returns false if file not exists;
    /// </summary>
    /// <returns></returns>
    private static bool LoadDaemonInfo(string path){
        // Returns true whenever the file exists, even if DecodePackage fails.
        if(File.Exists(path)){
            using(ApkDecoder apk=new ApkDecoder(path)){
                if(apk.DecodePackage()){
                    newDaemonVersionCode=apk.VersionCode;
                    newDaemonVersionName=apk.VersionName;
                }
            }
            newDaemonPath=path;
            return true;
        }
        return false;
    }

    internal bool UpgradeDaemon(){

        // A finished download is applied first so the comparison uses the newest local package. A
        // server check is queued once, and its download is only picked up by a later call.
        RefreshLocalDaemon();

        int current_daemon_version;
        current_daemon_version=this.VersionCode;
        // Example: a device code of 325 selects the new protocol; 324 or lower selects the old
        // one.
        this.isNewProtocol=current_daemon_version>324; ///before 5.2.1 is old daemon;

        // Example: device 300 and local 330 trigger an install. Equal or higher device codes
        // return false without installing. A timed-out query leaves versionCode at its last value
        // (0 at first), which also triggers an install.
        if(  current_daemon_version < newDaemonVersionCode){
            device.ReportConnectStep(ConnectionStep.UpdateDaemon);

            Trace.WriteLine(string.Format("CurrentDaemon Version: {0}, found new daemon Version: {1}", current_daemon_version, newDaemonVersionCode));

            if(device.ConnectionMode == DeviceConnectionMode.RootUserData){
                bool re_try=false;
                // The first failed install leads to one uninstall and a second install attempt. A
                // second failure, or a failed uninstall, breaks out and returns false. WaitDone
                // here has no timeout.
                do{
                    currentTask=this.Install(newDaemonPath, this.OnDaemonInstallCompleted);
                    if(currentTask!=null && currentTask.WaitDone()){
                        isNewProtocol=newDaemonVersionCode > 324; //new daemon, mean version number is large than 5.2.1;
                        currentTask=null;

                        return true;
                    }
                    if(!re_try){
                        re_try = true;
                        if(this.UnInstall()){
                            continue;
                        }
                    }
                    break;
                }while(true);
                currentTask=null;
            }else{
                bool isUnMarketOk=false;
                // Checks the unknown-sources setting up to three times with no delay, reporting
                // NeedAllowUnknownSource each time it is off. One more check follows at the next
                // if.
                for(int i=0;i<3;i++)
                {
                    isUnMarketOk=device.AppManager.IsAllowUnMarketInstall;

                    if(!isUnMarketOk){
                        device.ReportConnectStep(ConnectionStep.NeedAllowUnknownSource);
                        continue;
                    }else{
                        break;
                    }
                }

                if(isUnMarketOk || device.AppManager.IsAllowUnMarketInstall){
                    using(FileStream fs=new FileStream(newDaemonPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite)){
                        // Applications.Install hands back the task through currentTask. If it is
                        // null, the method falls through and returns false.
                        AndroidAppItem installer=(AndroidAppItem)device.AppManager.Applications.Install(
                            fs, Path.GetFileName(newDaemonPath), AppInstallMedia.Auto, true, this.OnDaemonInstallCompleted, null, out currentTask);

                        if(currentTask != null)
                        {
                            /// it may be cancel, if cancel first step, it would return null immediately.
                            bool isDone=currentTask.WaitDone(); // it would wait user install.
                            if(isDone){

                                ///start daemon;
                                device.ReportConnectStep(ConnectionStep.StartDaemon);
                                int start_time=Environment.TickCount;

                                /// wait until daemon app is loaded, at most 30 seconds;
                                while(!device.connectionCancelled && (Environment.TickCount-start_time)<30*1000 && !(isDone=installer.WaitUntilLoaded(100))){
                                    if(!device.Session.IsConnected){ //device disconnect.
                                        isDone=false;
                                        break;
                                    }
                                }

                                if(isDone){
                                    isNewProtocol=(newDaemonVersionCode>324);
                                }
                            }
                            // Returns false if the app did not load in time, the connection was
                            // cancelled or the session dropped.
                            return isDone;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// apply downloaded daemon, and check new daemon version once;
    /// </summary>
    private void RefreshLocalDaemon(){
        ApplyDownloadedDaemon();

        if(!isUpdateCheckStarted){
            isUpdateCheckStarted=true;
            ThreadPool.QueueUserWorkItem(this.CheckDaemonUpdate);
        }
    }

    /// <summary>
    /// Runs on a thread pool thread and fetches the server's version name with a 10 second timeout.
    /// </summary>
    private void CheckDaemonUpdate(object state){
        string daemonVersionName
            =ZALRELIN.Common.HttpHelper.Instance.Get(
                ZalrelinConfig.AppConfig.Drivers.DaemonVersionNameURL,10000);

        if(!string.IsNullOrEmpty(daemonVersionName)){

            /// we should check daemon version first;
            int compareValue=0;
            try{
                // Version compares dotted numbers. If either value fails to parse, including a
                // null newDaemonVersionName, the string.Compare fallback orders by text, so "5.10"
                // sorts before "5.9".
                Version clientVer=new Version(newDaemonVersionName);
                Version serverVer=new Version(daemonVersionName);
                compareValue=clientVer.CompareTo(serverVer);
            }catch(Exception){
                compareValue=string.Compare(newDaemonVersionName,daemonVersionName);
            }
            if(compareValue<0){
                using(WebClient client=new WebClient()){
                    try {
                        string tempPath=ZalrelinConfig.AppConfig.Drivers.TempDaemonPath;

                        DirectoryInfo tempDirInfo=new DirectoryInfo(Path.GetDirectoryName(tempPath));
                        if(!tempDirInfo.Exists){
                            tempDirInfo.Create();
                        }

                        // A successful download sets IsDaemonDownloadOK, and ApplyDownloadedDaemon
                        // moves the file into place on a later refresh. Errors are only traced and
                        // leave the flag unchanged.
                        client.DownloadFile(ZalrelinConfig.AppConfig.Drivers.DaemonDownloadURL, tempPath);
                        ZalrelinConfig.AppConfig.Drivers.IsDaemonDownloadOK=true;

                        Trace.WriteLine(string.Format("Download Daemon Ok, Version={0}", daemonVersionName));
                    }catch(Exception e){
                        Trace.WriteLine("UpdateDaemonDB Error : ");
                        Trace.WriteLine(e.Message);
                    }
                }
            }
        }
    }

    private bool ApplyDownloadedDaemon(){ ///make new daemon valid;
        if(ZalrelinConfig.AppConfig.Drivers.IsDaemonDownloadOK){
            /// check temp daemon of new version get;
            if(File.Exists(ZalrelinConfig.AppConfig.Drivers.TempDaemonPath)){
                try{
                    string daemonPath=ZalrelinConfig.AppConfig.Drivers.AppDaemonPath;

                    // Overwrites the app daemon path, removes the temp file and reloads the static
                    // version info. The flag is then cleared so the same download is not applied
                    // twice. Any exception is swallowed and leaves the flag set, so the next
                    // refresh tries again.
                    File.Copy(ZalrelinConfig.AppConfig.Drivers.TempDaemonPath,daemonPath,true);
                    File.Delete(ZalrelinConfig.AppConfig.Drivers.TempDaemonPath);

                    LoadDaemonInfo(daemonPath);

                    ZalrelinConfig.AppConfig.Drivers.IsDaemonDownloadOK=false;
                    return true;
                }catch{
                }
            }
        }
        return false;
    }

    #region IDaemonManager members
    public void CancelPendingTask() {
        ///cancel;
        if (this.currentTask != null) {
            this.currentTask.Cancel();
        }
    }

    public IAsyncTask Install(string daemonPath, SyncCompletedHandler completed){
        // An empty path resolves the same way as in the constructor. A missing file yields a
        // DummyAsyncTask built with false and the callback, and no adb call is made.
        if (string.IsNullOrEmpty(daemonPath)) {
            string tempPath = ZalrelinConfig.AppConfig.Drivers.AppDaemonPath; //local config daemon path.

            if (File.Exists(tempPath)) {
                daemonPath = tempPath;
            } else {
                daemonPath = ZalrelinConfig.AppConfig.Drivers.LocalDaemonPath; //local embed daemon install;
            }
        }
        if (false == File.Exists(daemonPath)) {
            return new DummyAsyncTask(false,completed,null);
        }

        ///for root daemon issue;
        device.ReleaseSession();
        Trace.WriteLine("Install daemon...");
        return AdbHelper.InstallApp(device, daemonPath, AppInstallMedia.Memory, true, completed, null, null);
    }

    /// <summary>
    /// Removes the package named by DaemonPackage, not AppPackage.
    /// </summary>
    public bool UnInstallOldDaemon(){ ///only for old daemon name;
        Trace.WriteLine("Uninstall oldDaemon...");
        string execptionMessage;
        return AdbHelper.UnInstall(device, DaemonConfig.DaemonPackage, device.DeviceInfo.PSN, false, out execptionMessage);
    }

    public bool UnInstall(){
        device.ReleaseSession(); ///for every can call;
        Trace.WriteLine("uninstall daemon...");
        string execptionMessage;
        bool isOK= AdbHelper.UnInstall(device, DaemonConfig.AppPackage, device.DeviceInfo.PSN, false, out execptionMessage);

        // Clearing versionName makes the next Version read query the device again.
        if(isOK){
            versionName=string.Empty; ///clear device version;
        }
        return isOK;
    }

    public bool StopAllAdb() {
        AdbHelper.KillAllAdbs();
        return true;
    }

    public string[] GetAdbDevices() {
        return AdbHelper.GetAdbDevices();
    }

    public string Execute(string cmd, string param) {
        // The command and its parameter are joined with one space.
        return AdbHelper.Execute(device, cmd + " " + param, string.Empty);
    }

    public bool Start() {
        // Start launches DaemonComponent and Stop launches AppPackage/.stopDaemon. Both return
        // true only for StartUpResult.Ok.
        return AdbHelper.StartUp(device, DaemonConfig.DaemonComponent, device.DeviceInfo.PSN)==StartUpResult.Ok;
    }

    public bool Stop() {
        return AdbHelper.StartUp(device, DaemonConfig.AppPackage + "/.stopDaemon", device.DeviceInfo.PSN)==StartUpResult.Ok;
    }
    #endregion

    private void OnRootPowerResponse(object sender, IQResponseEventArgs e)
    {
        // Only a response state updates hasRootPower, where any nonzero myroot means root. Other
        // states leave the value as it was.
        if(e.State==IQResponseType.response){
            DaemonRootPowerResponse rootPwer=e.GetResponse<DaemonRootPowerResponse>();

            this.hasRootPower=rootPwer.deviceinfo.myroot!=0;
        }
    }

    private void OnConfirmOnPhoneMessage(object sender, XmlElement element)
    {
        if(element==null)return;
        // The raw element is parsed with RootRequestConfirmMsgBody as its body type. Only the
        // daemonapp item type raises the event, with null event args, and other types are ignored.
        MsgResponsePacket packet=new MsgResponsePacket(element,typeof(RootRequestConfirmMsgBody));

        RootRequestConfirmMsgBody rootBody=packet.Body as RootRequestConfirmMsgBody;
        if(rootBody!=null && rootBody.item!=null){
            switch(rootBody.item.type){
            case RootRequestConfirmType.daemonapp:
                if(this.daemonRequestRootPower!=null){
                    this.daemonRequestRootPower(this, null);
                }
                break;
            }
        }
    }

    private void OnDaemonVersionResponse(object sender, IQResponseEventArgs e)
    {
        // Only a response state updates the cache. Otherwise Version returns whatever was cached
        // before.
        if( e.State== IQResponseType.response){
            DaemonPacket response=e.GetResponse<DaemonPacket>();
            versionName=response.daemon.versionname;
            versionCode=response.daemon.versioncode;
        }
    }
}
}
