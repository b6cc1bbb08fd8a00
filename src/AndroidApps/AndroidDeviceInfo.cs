/*
 * Holds the properties of one connected Android device and keeps them current through the device's
 * session. Load sends a deviceinfo query. LoadProcessor copies the reply into base properties and
 * a keyed dictionary, raises completion, and invokes a SyncCompletedHandler found in the user
 * state. Each constructor registers a battery handler on the session's packet dispatcher, so
 * battery notifications update BatteryStatus and BatteryLevel apart from Load. ResolveSerialNumber
 * separately reconciles PSN with the serial read from the USB interface and the adb device list,
 * killing adb and retrying while the interface is locked. Equality and hashing rest on PSN, then
 * IMEI.
 */
namespace AndroidApps
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Xml;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal class AndroidDeviceInfo : DeviceInfo, IAndroidDeviceInfo
    {
        /// <summary>
        /// Supplies the session used for the battery handler and the deviceinfo query, and the
        /// daemon whose root flag and version LoadProcessor records.
        /// </summary>
        private AndroidDevice _device;
        /// <summary>
        /// Set once ResolveSerialNumber confirms a serial; until then every call that finds no
        /// lookup already running performs the lookup.
        /// </summary>
        bool bSerialNumberSet = false;
        /// <summary>
        /// Guards ResolveSerialNumber against re-entry: a call made while a lookup is in progress
        /// returns at once.
        /// </summary>
        bool bSNretriving = false;
        string googleAccount;

        /// <summary>
        /// Seeds SerialNumber from the PSN carried by baseinfo.
        /// </summary>
        public AndroidDeviceInfo(AndroidDevice device, DeviceBaseInfo baseinfo)
            : base(baseinfo)
        {
            this._device = device;
            SyncState = SyncState.None;
            SerialNumber = this.PSN;
            AddBatteryHandler();
        }

        /// <summary>
        /// Same as the base-info constructor, but takes the Id explicitly and leaves SerialNumber
        /// untouched.
        /// </summary>
        public AndroidDeviceInfo(AndroidDevice device, DeviceBaseInfo baseinfo, string id)
            : base(baseinfo)
        {
            this._device = device;
            base.Id = id;
            SyncState = SyncState.None;
            AddBatteryHandler();
        }

        /// <summary>
        /// Builds the info from discovery values with no base info; isn is used at once as Id,
        /// SerialNumber and IMEI.
        /// </summary>
        public AndroidDeviceInfo(AndroidDevice device, string mac, string brand, string model, string isn, A.DevicePlatform osPlatform)
            : base(String.Empty)
        {
            this._device = device;
            base.Id = isn;
            base.SerialNumber = isn;
            base.WiFiAddress = mac;
            base.Manufacturer = brand;
            base.Model = model;
            base.IMEI = isn;
            base.OSPlatform = osPlatform;
            SyncState = SyncState.None;
            AddBatteryHandler();
        }

        /// <summary>
        /// Major part of OSVersionCode, which LoadProcessor parses from the reply's osversion text.
        /// </summary>
        public int OSMajorVersion
        {
            get { return base.OSVersionCode.Major; }
        }

        public int OSMinorVersion
        {
            get { return base.OSVersionCode.Minor; }
        }

        /// <summary>
        /// Maps the parsed version to a release name: 4.2 gives Major 4 and Minor 2 and so
        /// JellyBean, 2.5 falls to the default Gingerbread, and a major of 5 or more gives Unknown.
        /// </summary>
        public AndroidVersionCode AndroidVersionCode
        {
            get
            {
                AndroidVersionCode code = AndroidVersionCode.Unknown;
                int m = OSMinorVersion;

                switch (OSMajorVersion)
                {
                    //froyo版本和1.0版本存在冲突，在android平台不存在1.0版本，故使用Froyo
                    case 0: code = AndroidVersionCode.Froyo; break;
                    // Any 1.x minor other than 5 or 6 maps to First.
                    case 1:
                        switch (m)
                        {
                            case 5: code = AndroidVersionCode.Cupcake; break;
                            case 6: code = AndroidVersionCode.Donut; break;
                            default: code = AndroidVersionCode.First; break;
                        }
                        break;
                    case 2:
                        switch (m)
                        {
                            case 0: case 1: code = AndroidVersionCode.Eclair; break;
                            case 2: code = AndroidVersionCode.Froyo; break;
                            case 3: default: code = AndroidVersionCode.Gingerbread; break;
                        }
                        break;
                    case 3: code = AndroidVersionCode.Honeycomb; break;
                    case 4:
                        switch (m)
                        {
                            case 0: code = AndroidVersionCode.IceCreamSandwich; break;
                            case 1: case 2: case 3: code = AndroidVersionCode.JellyBean; break;
                            case 4: default: code = AndroidVersionCode.KitKat; break;
                        }
                        break;
                    default: break;
                }

                return code;
            }
            // Assigns the version text, such as 2.3 for Gingerbread, while the getter derives its
            // result from OSVersionCode instead; values without a case leave OSVersion as it was.
            internal set
            {
                switch (value)
                {
                    case AndroidVersionCode.Cupcake: OSVersion = "1.5"; break;
                    case AndroidVersionCode.Donut: OSVersion = "1.6"; break;
                    case AndroidVersionCode.Eclair: OSVersion = "2.1"; break;
                    case AndroidVersionCode.Froyo: OSVersion = "2.2"; break;
                    case AndroidVersionCode.Gingerbread: OSVersion = "2.3"; break;
                    case AndroidVersionCode.Honeycomb: OSVersion = "3.0"; break;
                    case AndroidVersionCode.IceCreamSandwich: OSVersion = "4.0"; break;
                    case AndroidVersionCode.JellyBean: OSVersion = "4.1"; break;
                    case AndroidVersionCode.KitKat: OSVersion = "4.4"; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Forwards to the base; ResolveSerialNumber assigns it through the protected setter.
        /// </summary>
        public override string PSN
        {
            get
            {
                return base.PSN;
            }
            protected set
            {
                base.PSN = value;
            }
        }

        public string GoogleAccount
        {
            get { return googleAccount; }
            set { googleAccount = value; }
        }

        /// <summary>
        /// This and the properties below are kept in the property dictionary, with reads passing
        /// string.Empty to GetDictString as the fallback.
        /// </summary>
        public string AndroidId
        {
            get { return GetDictString("AndroidId", string.Empty); }
            set { _dictionary["AndroidId"] = value; }
        }

        public string Processor
        {
            get { return GetDictString("Processor", string.Empty); }
            set { _dictionary["Processor"] = value; }
        }

        public string MemoryCapacity
        {
            get { return GetDictString("MemoryCapacity", string.Empty); }
            set { _dictionary["MemoryCapacity"] = value; }
        }

        public string AvailableMemory
        {
            get { return GetDictString("AvailableMemory", string.Empty); }
            set { _dictionary["AvailableMemory"] = value; }
        }

        public string DaemonVersion
        {
            get { return GetDictString("DaemonVersion", string.Empty); }
            set { _dictionary["DaemonVersion"] = value; }
        }

        /// <summary>
        /// Matches another IDeviceInfo only when its platform is Unknown or equal to this one: a
        /// non-empty PSN is compared ignoring case, otherwise a non-empty IMEI is compared exactly,
        /// and with neither, or a different platform, the base comparison decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            IDeviceInfo other = obj as IDeviceInfo;
            if (other == null) return base.Equals(obj);

            if (other.OSPlatform == A.DevicePlatform.Unknown || other.OSPlatform == this.OSPlatform)
            {
                if (!string.IsNullOrEmpty(PSN))
                    return string.Compare(PSN, other.PSN, true /*ignor case*/) == 0;
                if (!string.IsNullOrEmpty(IMEI))
                    return IMEI.Equals(other.IMEI);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Follows the same PSN-then-IMEI order as Equals, so both draw on the same identifying
        /// value.
        /// </summary>
        public override int GetHashCode()
        {
            if (!string.IsNullOrEmpty(PSN))
                return PSN.GetHashCode();
            if (!string.IsNullOrEmpty(IMEI))
                return IMEI.GetHashCode();
            return base.GetHashCode();
        }

        /// <summary>
        /// Kills every adb process when the adb USB listing shows at most one device (0 or 1
        /// entries, not 2) and reports true when it did.
        /// </summary>
        internal bool TryResetAdb()
        {
            bool bRetry = false;
            string[] psn = AdbHelper.GetAdbUsbDevices();
            if (psn.Length <= 1)
            {
                // DriverInstallState reads Installing only while the kill runs and is restored in
                // finally even if KillAllAdbs throws.
                DeviceDriverInstallState d = DriverInstallState;
                try
                {
                    DriverInstallState = DeviceDriverInstallState.Installing;
                    AdbHelper.KillAllAdbs();
                    bRetry = true;
                }
                finally
                {
                    DriverInstallState = d;
                }

            }

            return bRetry;
        }
        /// <summary>
        /// Runs the lookup only when no serial has been confirmed, when forced, or when PSN
        /// contains '&amp;'. The loop ends on a confirmed serial from the interface, on an adb
        /// serial matching PSN, or once the interface is not locked; otherwise it kills adb and
        /// tries again.
        /// </summary>
        public void ResolveSerialNumber(bool isForceUpdate)
        {
            // Read once, so every pass of the loop matches against this starting value even after
            // PSN is overwritten.
            string psn = this.PSN;
            bool bIsTmpId = psn != null && psn.Contains("&");
            if (bSNretriving == false)
            {
                if (bSerialNumberSet == false || isForceUpdate || bIsTmpId)
                {
                    // Cleared in finally so an exception during the lookup does not block later
                    // calls.
                    bSNretriving = true;
                    try
                    {
                        bool bUpdated = false;
                        bool bLocked = false;
                        while (true)
                        {
                            //1：直接查询目标设备的设备路径 ，并查询序列号。
                            IDeviceNodeInfo pni = FindExpectInterface();
                            if (pni != null && !String.IsNullOrEmpty(pni.DevicePath))
                            {
                                string deviceInfPath;
                                deviceInfPath = pni.DevicePath;
                                bLocked = DeviceHelper.IsInterfaceLocked(deviceInfPath);
                                string s = DeviceHelper.GetDeviceSerialNumber(deviceInfPath);
                                if (!string.IsNullOrEmpty(s))
                                {
                                    // An empty PSN takes any serial read, but this branch does not
                                    // set bSerialNumberSet itself, so the loop goes on to the adb
                                    // check unless a serial was confirmed earlier.
                                    if (string.IsNullOrEmpty(psn))
                                    {
                                        bUpdated = !string.Equals(s, psn);
                                        PSN = s;
                                        SerialNumber = s;
                                    }
                                    else
                                    {
                                        // A known PSN is replaced only by a serial other than "?",
                                        // and that replacement marks the serial as confirmed.
                                        if (s != "?")
                                        {
                                            bUpdated = !string.Equals(s, psn);
                                            bSerialNumberSet = true;
                                            PSN = s;
                                            SerialNumber = s;
                                        }
                                    }
                                }
                            }
                            //序列号有更新 且获取成功
                            if (bUpdated && bSerialNumberSet)
                            {
                                break;
                            }

                            //2：psn 可能存放的usb接口已经修改（增加了存储卡或在设备管理器端禁用usb再启用），已知pid，vid，根据psn前缀识别该设备。 非必然成功
                            bool bVerify = false;
                            // Prefix length used below to match adb serials: the index of the
                            // first '?' or character above 597, falling back to the full PSN
                            // length when there is none or it sits before index 10. With a
                            // 16-character PSN holding '?' at index 12, the first 12 characters
                            // are compared; with '?' at index 3, all 16 are.
                            int nCustomLen = 0;
                            if (!string.IsNullOrEmpty(psn))
                            {
                                bool bSerialQuestion = false;
                                for (int i = 0; i < psn.Length; i++)
                                {
                                    char c = psn[i];
                                    if (c == '?' || c > 597)
                                    {
                                        nCustomLen = i;
                                        break;
                                    }
                                    else if (c == '?')
                                    {
                                        bSerialQuestion = true;
                                    }
                                }
                                if (!bSerialQuestion && nCustomLen < 10)
                                {
                                    nCustomLen = psn.Length;
                                }
                            }

                            //3：查询adb设备是否存在该设备，该方式可能由于adb其他usb设备干扰找不到。
                            string[] adbs = AdbHelper.GetAdbUsbDevices();
                            //adb设备存在该设备的序列号    
                            foreach (string sn in adbs)
                            {
                                // An exact match, or PSN followed by VID and PID as four hex
                                // digits each (VID 0x1234 and PID 0xAB append 123400ab), is
                                // accepted at once; case is ignored.
                                if (string.Compare(sn, psn, true) == 0
                                    || string.Compare(sn, psn + String.Format("{0:x4}{1:x4}", this.VID, this.PID), true) == 0)
                                {
                                }
                                else
                                {
                                    // Otherwise the adb serial must be longer than the prefix and
                                    // agree with PSN on its first nCustomLen characters, ignoring
                                    // case.
                                    if (sn.Length > nCustomLen)
                                    {
                                        if (string.Compare(sn.Substring(0, nCustomLen), psn.Substring(0, nCustomLen), true) != 0)
                                            continue;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                // The first adb serial that passes becomes PSN and SerialNumber
                                // and is marked as confirmed.
                                bVerify = true;
                                bSerialNumberSet = true;
                                PSN = sn;
                                SerialNumber = sn;
                                break;
                            }
                            if (bVerify)
                            {
                                break;
                            }

                            //没有查询上也没有检测到usb设备已经落地。
                            if (!bLocked)
                            {
                                break;
                            }
                            // Only a locked interface gets past the break above; adb is then
                            // killed and the loop repeats for as long as the interface stays
                            // locked and nothing matches.
                            Trace.WriteLine("Device not found, try to kill adb");
                            bVerify = true;
                            AdbHelper.KillAllAdbs();
                        }
                    }
                    finally
                    {
                        bSNretriving = false;
                    }
                }
            }
        }


        /// <summary>
        /// Puts SyncState back to None, the value every constructor sets.
        /// </summary>
        internal void ResetSyncState()
        {
            SyncState = SyncState.None;
        }


        /// <summary>
        /// Seeds each known key with an empty string; the dictionary-backed properties above read
        /// and write these keys.
        /// </summary>
        protected override void InitializeProperties()
        {
            _dictionary.Add("Manufacturer", String.Empty);
            _dictionary.Add("Brand", String.Empty);
            _dictionary.Add("Model", String.Empty);
            _dictionary.Add("Alias", String.Empty);
            _dictionary.Add("OSVersion", String.Empty);

            _dictionary.Add("Processor", String.Empty);
            _dictionary.Add("MemoryCapacity", String.Empty);
            _dictionary.Add("AvailableMemory", String.Empty);
            _dictionary.Add("ScreenSize", String.Empty);
            _dictionary.Add("BaseBand", String.Empty);
            _dictionary.Add("BootLoader", String.Empty);
            _dictionary.Add("SerialNumber", String.Empty);

            _dictionary.Add("Carrier", String.Empty);
            _dictionary.Add("PhoneNumber", String.Empty);
            _dictionary.Add("IMEI", String.Empty);
            _dictionary.Add("IMSI", String.Empty);
            _dictionary.Add("Language", String.Empty);
            _dictionary.Add("BatteryLevel", String.Empty);
            _dictionary.Add("DaemonVersion", String.Empty);
        }

        #region Wifi info services
        /// <summary>
        /// Called from each constructor; messages whose body has ns='battery' are routed to
        /// ReceiveBatteryInfoChange.
        /// </summary>
        private void AddBatteryHandler()
        {
            _device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='battery']", ReceiveBatteryInfoChange);
        }

        private void ReceiveBatteryInfoChange(object sender, XmlElement e)
        {
            if (e == null) return;

            // A body of another type makes bodyInfo null below, and the update is skipped.
            MsgResponsePacket message = new MsgResponsePacket(e, typeof(BatteryNotifyMsgBody));

            BatteryNotifyMsgBody bodyInfo = message.Body as BatteryNotifyMsgBody;
            if (bodyInfo != null && bodyInfo.item != null)
            {
                string level = bodyInfo.item.batterylevel;
                // The wire status is one-based: status 1 maps to the first A.BatteryState
                // value.
                A.BatteryState state = (A.BatteryState)(bodyInfo.item.batterystatus - 1);
                BatteryStatus = state;
                // A level such as "85%" has trailing percent signs trimmed and parses to 85; the
                // raw text goes into BatteryLevel and 85 into the notification. An empty or
                // unparsable level still updates BatteryStatus but raises no notification.
                if (!String.IsNullOrEmpty(level))
                {
                    int percentage;
                    if (Int32.TryParse(level.TrimEnd(new char[] { '%' }), out percentage))
                    {
                        BatteryLevel = level;
                        // batterystate is cast directly to BatteryNotifyType, without the
                        // one-based shift applied to batterystatus.
                        OnBatteryChargeNotified(new BatteryNotifyEventArgs((BatteryNotifyType)bodyInfo.item.batterystate, state, percentage));
                    }
                }
            }
        }

        #endregion

        #region IDeviceInfo

        /// <summary>
        /// Marks the info as Loading and sends an IQ get with a deviceinfo query; LoadProcessor
        /// handles the reply and moves the state to Loaded or Error.
        /// </summary>
        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            SyncState = SyncState.Loading;

            IAsyncTask task = _device.Session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("deviceinfo")),
                new IQResponseEventHandler(LoadProcessor),
                callback, userState);

            return task;
        }

        /// <summary>
        /// On a response, copies the reply into the properties, bumps _infoversion and raises
        /// OnInfoChanged; any other state sets Error. A response without a deviceinfo node leaves
        /// the state Loaded but changes no property. In every case the trailing block raises
        /// OnCompleted, then calls e.UserState if it is a SyncCompletedHandler.
        /// </summary>
        private void LoadProcessor(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                SyncState = SyncState.Loaded;

                DeviceinfoResponse.DeviceInfoNode response = e.GetResponse<DeviceinfoResponse>().deviceinfo;
                if (response != null)
                {
                    // Brand comes from the reply's brand field; Manufacturer keeps its current
                    // value unless the reply's manufacturer is something other than "unknown", in
                    // any letter case.
                    string maker = ConvertHelper.CapitalizeFirst(response.brand);
                    string brand = Manufacturer;
                    if (0 != string.Compare(response.manufacturer, "unknown", true))
                    {
                        brand = ConvertHelper.CapitalizeFirst(response.manufacturer);
                    }
                    Brand = maker;
                    Manufacturer = brand;
                    string model = response.model;
                    // Drops a leading brand name from the model, ignoring case: brand Acme with
                    // model "ACME X1" leaves " X1", which is trimmed to "X1" when it differs from
                    // the current Model.
                    if (model != null && model.ToLower().StartsWith(brand.ToLower()))
                    {
                        model = model.Substring(brand.Length);
                    }
                    if (model != Model)
                    {
                        Model = model.Trim();
                    }

                    Processor = response.processor;
                    // Memory totals arrive as text with a KB, MB or GB suffix and are stored as
                    // whole megabytes.
                    MemoryCapacity = ConvertMemoryToReadable(response.memtotal);
                    AvailableMemory = ConvertMemoryToReadable(response.memfree);
                    IMEI = response.imei;
                    Bootloader = response.bootloader;
                    Baseband = response.baseband;
                    BatteryLevel = response.batterylevel;
                    PhoneNumber = response.number;
                    // phoneroot sets this info's HasRoot and myroot sets the daemon's root flag;
                    // any non-zero value counts as true.
                    HasRoot = response.phoneroot != 0;
                    _device.Daemon.HasRootPower = response.myroot != 0;
                    Carrier = response.carrier;
                    OSVersion = response.osversion;
                    // System.Version needs at least major and minor parts: "4.4.2" parses to 4.4
                    // and so KitKat, while "4", null or other unparsable text falls back to 2.2,
                    // which AndroidVersionCode reads as Froyo.
                    try
                    {
                        OSVersionCode = new Version(response.osversion);
                    }
                    catch (Exception)
                    {
                        OSVersionCode = new Version(2, 2);
                    }
                    
                    ScreenSize = new Size(response.widthpixels, response.heightpixels);
                    AndroidId = response.deviceid;
                    GoogleAccount = response.googleaccount;
                    DaemonVersion = _device.Daemon.Version;

                    string locale = response.locale;
                    if (locale != null)
                    {
                        try
                        {
                            CultureInfo cultureInfo;
                            try
                            {
                                // Tried first as a full culture name; when that lookup throws, the
                                // loop below takes the first culture whose two- or three-letter
                                // ISO language name equals the text, ignoring case.
                                cultureInfo =  CultureInfo.GetCultureInfo(locale);
                            }
                            catch (Exception) 
                            {
                                cultureInfo = null;
                                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
                                {
                                    if (String.Equals(culture.TwoLetterISOLanguageName, locale, StringComparison.InvariantCultureIgnoreCase) ||
                                        String.Equals(culture.ThreeLetterISOLanguageName, locale, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        cultureInfo = culture;
                                        break;
                                    }
                                }

                            }
                            if (cultureInfo != null)
                            {
                                // With a culture found, both values are native display names.
                                // RegionInfo throws for a neutral culture; the outer catch traces
                                // that after Language is already set.
                                Language = cultureInfo.NativeName;
                                RegionInfo ri = new RegionInfo(cultureInfo.LCID);
                                if (ri != null)
                                {
                                    Country = ri.NativeName;
                                }
                            }
                            else
                            {
                                // Without a culture the text is split on '-': "xx-YY" gives
                                // Language xx and Country YY, and text with no dash sets Language
                                // only.
                                string[] cci = locale.Split(new char[] { '-' });
                                if (cci.Length > 0)
                                {
                                    Language = cci[0];
                                    if (cci.Length > 1)
                                    {
                                        Country = cci[1];
                                    }
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            Trace.WriteLine(ee.Message);
                        }
                    }
                    // Incremented once for each response that carried a deviceinfo node, just
                    // before OnInfoChanged.
                    _infoversion++;
                    OnInfoChanged(e);
                }
            }
            else
            {
                SyncState = SyncState.Error;
            }
            {
                // Runs after either branch, so completion is raised for errors as well as
                // responses.
                SyncCompletedEventArgs f = e.ToSyncCompletedEventArgs(_device, this);
                OnCompleted(f);
                if (e.UserState is SyncCompletedHandler)
                {
                    ((SyncCompletedHandler)e.UserState).Invoke(this, f);
                }
            }
        }
        /// <summary>
        /// Converts through bytes with integer division, so "2048KB" gives 2MB, "1500KB" rounds
        /// down to 1MB, and unreadable text gives 0MB.
        /// </summary>
        private string ConvertMemoryToReadable(string memory)
        {
            return string.Format("{0}MB", (GetBytesFromReadableText(memory) / 1024) / 1024);
        }

        /// <summary>
        /// Returns 0 for null, empty, an unknown suffix or a number that does not parse; the suffix
        /// check ignores case, so "512mb" gives 536870912.
        /// </summary>
        private long GetBytesFromReadableText(string readableText)
        {
            //kb 1024 Byte
            //mb 1024 * 1024 Byte
            //gb 1024 * 1024*1024 Byte
            if (!string.IsNullOrEmpty(readableText))
            {
                long result;

                if (readableText.EndsWith("KB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(readableText.Substring(0, readableText.Length - 2), out result))
                    {
                        return result * 1024;
                    }
                }
                else if (readableText.EndsWith("MB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(readableText.Substring(0, readableText.Length - 2), out result))
                    {
                        return result * 1024 * 1024;
                    }
                }
                else if (readableText.EndsWith("GB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(readableText.Substring(0, readableText.Length - 2), out result))
                    {
                        return result * 1024 * 1024 * 1024;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Explicit interface member exposing the base flag that LoadProcessor fills from
        /// phoneroot.
        /// </summary>
        bool IAndroidDeviceInfo.HasRoot
        {
            get { return base.HasRoot; }
        }

        
        #endregion
    }
}
