/*
 * Reads an APK, given as a file path or a seekable stream, and extracts the package name, version
 * code and name, minimum SDK version, per-locale application labels and per-density icons.
 * DecodePackage is a light pass that reads only the root element's attributes from the binary
 * AndroidManifest.xml. Decode first loads resources.arsc into a ResTable, then renders the
 * manifest to XML text with that table attached and parses the text with XmlDocument. It then
 * resolves '@type/name' references for the version name, label and icon through the table's first
 * main package. Results stay in fields and are read through the properties and GetAppName after a
 * decode call, and Dispose closes the stream only when this class opened it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AndroidApps;
using ZALRELIN.Device.Android.Common.Apk.directory;
using ZALRELIN.Device.Android.Common.Apk.res;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;
using ZALRELIN.Device.Android.Common.Apk.res.decoder;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// APK解码
    /// </summary>
    public class ApkDecoder : IDisposable
    {
        /// <summary>
        /// 资源开始前缀
        /// </summary>
        private const char RES_PREFIX = '@';
        /// <summary>
        /// AndroidManifestXml文件路径
        /// </summary>
        private const string AndroidManifestXml = "AndroidManifest.xml";
        /// <summary>
        /// 资源表文件路径
        /// </summary>
        private const string resources_arsc = "resources.arsc";
        /// <summary>
        /// Name of the root element: DecodePackage compares it ignoring case, while DecodeManifest
        /// passes it to SelectSingleNode, where XPath name matching is case-sensitive.
        /// </summary>
        private const string TAG_manifest = "manifest";
        /// <summary>
        /// 包名
        /// </summary>
        private const string TAG_package = "package";
        /// <summary>
        /// VersionCode
        /// </summary>
        private const string ATTR_versionCode = "android:versionCode";
        /// <summary>
        /// 版本号
        /// </summary>
        private const string ATTR_versionName = "android:versionName";
        /// <summary>
        /// 文档结束事件
        /// </summary>
        private const int XML_END_DOCUMENT = 1;
        /// <summary>
        /// 节点开始事件
        /// </summary>
        private const int XML_START_TAG = 2;

        /// <summary>
        /// 应用程序资源名称
        /// </summary>
        private string defaultAppName;
        /// <summary>
        /// 应用程序图标字节数组
        /// </summary>
        private byte[] defaultAppIcon;
        /// <summary>
        /// 应用软件包大小
        /// </summary>
        private long packageSize;
        /// <summary>
        /// APK文件输入流
        /// </summary>
        private Stream packageStream;
        /// <summary>
        /// 是否处理完成后关闭流
        /// </summary>
        private bool isCloseStream = false;
        /// <summary>
        /// 文件名
        /// </summary>
        private string fileName;
        /// <summary>
        /// 包名
        /// </summary>
        private string packageName;
        /// <summary>
        /// 版本名
        /// </summary>
        private string versionName;
        /// <summary>
        /// 版本号
        /// </summary>
        private int versionCode;
        /// <summary>
        /// 应用程序资源名称列表,Key为Language-Country
        /// </summary>
        private Dictionary<Locale, string> appNameList;

        /// <summary>
        /// 应用程序资源图标列表,Key为密度
        /// </summary>
        private Dictionary<String, byte[]> appIconList;
        /// <summary>
        /// 最低版本安卓版本
        /// </summary>
        private String minSdkVersion;

        /// <summary>
        /// 构造ApkDecoder实例
        /// </summary>
        /// <param name="apkFile">文件名</param>
        public ApkDecoder(string apkFile)
        {
            this.ApkFile = apkFile;
            // Opens the file read-only and lets other readers share it; the flag set next marks
            // the stream as owned here, so Dispose closes it.
            this.packageStream = new FileStream(apkFile,
                            FileMode.Open, FileAccess.Read, FileShare.Read);
            isCloseStream = true;
        }

        /// <summary>
        /// 构造ApkDecoder实例
        /// </summary>
        /// <param name="apkStream">文件流</param>
        public ApkDecoder(Stream apkStream)
        {
            // A caller-supplied stream stays owned by the caller: isCloseStream stays false, so
            // Dispose leaves it open. Every ZipRODirectory pass sets Position to 0, so the stream
            // must support seeking.
            this.packageStream = apkStream;
        }

        /// <summary>
        /// 获取应用软件包大小
        /// </summary>
        public long PackageSize
        {
            // Zero until Decode runs, which sets it from the stream's Length; DecodePackage leaves
            // it unchanged.
            get { return packageSize; }
        }

        
        /// <summary>
        /// 获取文件名
        /// </summary>
        public string ApkFile
        {
            get { return fileName; }
            private set { fileName = value; }
        }

        /// <summary>
        /// 获取包名
        /// </summary>
        public string PackageName
        {
            get { return packageName; }
            private set { packageName = value; }
        }

        /// <summary>
        /// 获取版本名
        /// </summary>
        public string VersionName
        {
            get { return versionName; }
            private set { versionName = value; }
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        public int VersionCode
        {
            get { return versionCode; }
            private set { versionCode = value; }
        }

        /// <summary>
        /// 获取应用程序资源名称列表,Key为Language-Country
        /// </summary>
        public Dictionary<Locale, string> AppNameList
        {
            get { return appNameList; }
            private set { appNameList = value; }
        }

        /// <summary>
        /// 获取应用程序资源图标列表,Key为密度名称
        /// </summary>
        public Dictionary<String, byte[]> AppIconList
        {
            get { return appIconList; }
            private set { appIconList = value; }
        }

        /// <summary>
        /// 获取默认应用程序资源图标字节数组
        /// </summary>
        public byte[] DefaultAppIcon
        {
            get
            {
                // An icon from the resource configuration with no qualifiers, stored by
                // GetAppIconList, takes precedence over any density lookup.
                if (defaultAppIcon != null) return defaultAppIcon;
                if (AppIconList != null)
                {
                    if (AppIconList.Count > 0)
                    {
                        // Without a default icon, these exact keys are tried in this order, so a
                        // medium-density icon wins over low, high and extra-high; a key matches
                        // only if it equals the string GetAppIconList produced from
                        // ResConfig.ToString.
                        string[] densList = { "-mdpi", "-ldpi", "-hdpi", "-xhdpi" };
                        foreach (String key in densList)
                        {
                            if (AppIconList.ContainsKey(key))
                                return AppIconList[key];
                        }

                        //随机任意一个资源
                        foreach (byte[] iconByte in AppIconList.Values)
                        {
                            // If none of the listed keys is present, the first icon in the
                            // dictionary's enumeration order is returned.
                            return iconByte;
                        }
                    }
                }
                // Null when no icons were decoded, the list was left null, or it is empty.
                return null;
            }
            // The private setter writes the backing field that the getter checks first.
            private set { defaultAppIcon = value; }
        }

        /// <summary>
        /// 获取最低版本安卓版本
        /// </summary>
        public String MinSdkVersion
        {
            get { return minSdkVersion; }
            private set { minSdkVersion = value; }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~ApkDecoder()
        {
            // The finalizer runs the same cleanup as Dispose, so a stream opened from a path is
            // still closed if Dispose is never called.
            Dispose(false);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once Dispose has run, finalization is skipped, so the finalizer does not close the
            // stream a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Both the explicit path and the finalizer path close the stream only when the path
            // constructor opened it; the disposing argument does not change what happens.
            if (packageStream != null)
            {
                if (isCloseStream)
                {
                    packageStream.Close();
                }
            }
        }

        /// <summary>
        /// 获取指定语言资源值
        /// </summary>
        /// <param name="language">语言,如：zh,en,fr</param>
        /// <param name="country">国家/地区,如:CN,US</param>
        /// <returns>匹配的资源,没有返回默认值</returns>
        public string GetAppName(string language, string country)
        {
            // Without a language, the method goes straight to the default name.
            if (!string.IsNullOrEmpty(language))
            {
                if (AppNameList != null)
                {
                    if (AppNameList.Count > 0)
                    {
                        // Locale does not override equality, so a newly built Locale cannot serve
                        // as a lookup key and the keys are scanned instead. The first locale whose
                        // language matches wins, comparing ignoring case under the current
                        // culture. With an empty country, any region counts: asking for "zh" with
                        // no country returns whichever zh entry is enumerated first.
                        foreach (Locale locale in AppNameList.Keys)
                        {
                            if (locale.Language.Equals(language, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (string.IsNullOrEmpty(country) || //指定了语言，但未指定国家/地区，则使用语言匹配
                                    locale.Country.Equals(country, StringComparison.CurrentCultureIgnoreCase)) //指定了语言和国家/地区，则使用语言和国家/地区匹配
                                {
                                    return AppNameList[locale];
                                }
                            }
                        }
                    }
                }
            }
            // Falls back to the label from the unqualified resource or the literal label; this is
            // null when Decode found neither or has not run.
            return defaultAppName;
        }

        /// <summary>
        /// 解码应用软件包配置
        /// </summary>
        /// <returns>是否解码成功</returns>
        public bool DecodePackage()
        {
            // Reads the ZIP directly from packageStream without loading resources; ContainsFile
            // returns false both for a missing manifest and for any read error.
            ZipRODirectory apkPackageDirectory = new ZipRODirectory(packageStream);
            bool isSucess = apkPackageDirectory.ContainsFile(AndroidManifestXml);
            if (!isSucess)
            {
                return false;
            }

            // Stays false when no depth-1 start tag is named manifest, so the method then returns
            // false without setting the properties.
            bool isManifestFinded = false;
            //开始解码AndroidManifest.xml文件
            using (Stream manifestStream = apkPackageDirectory.GetFileInput(AndroidManifestXml))
            {
                XmlPullStreamDecoder axmlDecoder = new XmlPullStreamDecoder(manifestStream);
                while (true)
                {
                    // The pull decoder yields event codes; only start tags and the end of the
                    // document matter here, and every other event is skipped.
                    int type = axmlDecoder.next();
                    if (type == XML_END_DOCUMENT)
                        break;
                    if (type == XML_START_TAG)
                    {
                        // Depth 1 is the root element, so nested elements are ignored.
                        int tagChild = axmlDecoder.getDepth();
                        if (tagChild == 1)
                        {
                            //检测节点是否为manifest
                            string nodeName = axmlDecoder.getName();
                            if (TAG_manifest.Equals(nodeName, StringComparison.OrdinalIgnoreCase))
                            {
                                isManifestFinded = true;
                                int attrCount = axmlDecoder.getAttributeCount();
                                string attrName;
                                String attrValue;
                                string fullAttrName;
                                for (int i = 0; i != attrCount; i++)
                                {
                                    attrName = axmlDecoder.getAttributeName(i);
                                    attrValue = axmlDecoder.getAttributeValueString(i);
                                    // The name used for matching is the string returned by
                                    // getAttributeNamespace for the attribute name, joined to the
                                    // bare name. The android constants match only when that string
                                    // is the "android:" prefix, and package matches only when it
                                    // is empty.
                                    fullAttrName = string.Format("{0}{1}",
                                        axmlDecoder.getAttributeNamespace(attrName), attrName);
                                    //获取版本代码
                                    if (ATTR_versionCode.Equals(fullAttrName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        attrValue = axmlDecoder.getAttributeValue(i);
                                        int codeValue;
                                        // A versionCode that does not parse as an int leaves
                                        // codeValue at 0, so VersionCode becomes 0 instead of an
                                        // exception; "12" gives 12.
                                        int.TryParse(attrValue, out codeValue);
                                        VersionCode = codeValue;
                                    }//获取版本名称
                                    else if (ATTR_versionName.Equals(fullAttrName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        attrValue = axmlDecoder.getAttributeValue(i);
                                        // Stored as written, so a reference such as "@string/ver"
                                        // is not resolved in this pass; Decode resolves it through
                                        // GetVersionName.
                                        VersionName = attrValue;
                                    }
                                    else if (TAG_package.Equals(fullAttrName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        attrValue = axmlDecoder.getAttributeValue(i);
                                        PackageName = attrValue;
                                    }
                                }
                                // Stops once the root's attributes are read, so the rest of the
                                // manifest is never decoded.
                                break;
                            }
                        }
                    }
                }
            }
            return isManifestFinded;
        }

        /// <summary>
        /// 解码应用软件包
        /// </summary>
        /// <returns>是否解码成功</returns>
        public bool Decode()
        {
            // Any exception from unzipping, loading the resource table or resolving references is
            // caught below and turned into a false result.
            try
            {
                ZipRODirectory apkPackageDirectory = new ZipRODirectory(packageStream);
                // Length requires a seekable stream.
                packageSize = packageStream.Length;

                ResTable resTable = null;
                bool isResFinded = false;
                //1.解码ARSC资源文件
                using (Stream arscStream = apkPackageDirectory.GetFileInput(resources_arsc))
                {
                    // The assignment records whether resources.arsc exists. GetFileInput returns
                    // null for a missing entry and using accepts null, so an APK without the table
                    // still has its manifest decoded, only without resource resolution.
                    if (isResFinded = (arscStream != null))
                    {
                        AndrolibResources androlibResources = new AndrolibResources();
                        // Load failures arrive as AndrolibException, which the outer catch turns
                        // into false.
                        resTable = androlibResources.GetResTable(arscStream);
                    }
                }

                //2.解码AndroidManifest.xml文件
                using (Stream manifestStream = apkPackageDirectory.GetFileInput(AndroidManifestXml))
                {
                    if (manifestStream != null)
                    {
                        XmlPullStreamDecoder axmlDecoder = new XmlPullStreamDecoder(manifestStream);
                        // The attribute decoder is attached only when a table was loaded, and it
                        // is given the table's first main package, so resource attributes in the
                        // manifest are rendered against that package.
                        if (resTable != null)
                        {
                            ResAttrDecoder axmlDecoderAttrDecoder = new ResAttrDecoder();
                            List<ResPackage> resPackages = resTable.listMainPackages();
                            if (resPackages != null && resPackages.Count > 0)
                                axmlDecoderAttrDecoder.setCurrentPackage(resPackages[0]);
                            axmlDecoder.setAttrDecoder(axmlDecoderAttrDecoder);
                        }
                        // The binary manifest is rendered to XML text here, and DecodeManifest
                        // parses that text instead of the pull events.
                        string xmlContent = axmlDecoder.getXmlContent();
                        string applicationIconResourceName;
                        string applicationLabelResourceName;
                        //解码application节点，获取图标和标签属性
                        if (DecodeManifest(xmlContent, out applicationIconResourceName, out applicationLabelResourceName))
                        {
                            // The resolution steps need the table. Without resources.arsc, the
                            // version name keeps its raw manifest value such as "@string/ver", and
                            // AppNameList and AppIconList stay null.
                            if (isResFinded)
                            {
                                //3. 版本解码
                                GetVersionName(resTable, VersionName);
                                //4. 应用程序名称解码
                                GetAppNameList(resTable, applicationLabelResourceName);
                                //5. 应用程序图标解码
                                GetAppIconList(resTable, applicationIconResourceName, apkPackageDirectory);
                            }
                        }
                        else
                        {
                            // A manifest without a manifest root or an application element counts
                            // as failure.
                            return false;
                        }
                    }
                    else
                    {
                        // A missing AndroidManifest.xml entry also counts as failure.
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Only the message and stack trace go to Trace; the caller just sees false.
                System.Diagnostics.Trace.WriteLine(string.Format("ApkDecoder.Decode(fileName={0}) Error: ", ApkFile) + ex.Message);
                System.Diagnostics.Trace.Write(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 解码AndroidManifestXml
        /// </summary>
        private bool DecodeManifest(string fixedText, out string applicationIconResourceName, out string applicationLabelResourceName)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops XmlDocument from fetching external DTDs or entities
                // referenced in the text.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(fixedText);
                // The catch block assigns both out parameters too, because the compiler requires
                // them on every exit and LoadXml can throw before this point.
                applicationIconResourceName = string.Empty;
                applicationLabelResourceName = string.Empty;

                // The XPath "manifest" selects only a top-level element of that name.
                XmlNode node = xmlDoc.SelectSingleNode(TAG_manifest);
                if (node != null)
                {
                    //获取版本代码
                    int codeValue;
                    // A missing or non-numeric versionCode gives 0. Version, package and minimum
                    // SDK are set even when the application element is missing and the method
                    // returns false.
                    int.TryParse(GetAttributeValueByName(node, ATTR_versionCode), out codeValue);
                    VersionCode = codeValue;
                    //获取版本名称
                    VersionName = GetAttributeValueByName(node, ATTR_versionName);
                    //获取包名
                    PackageName = GetAttributeValueByName(node, TAG_package);

                    //获取Android最低版本
                    XmlNode usesSdkNode = node.SelectSingleNode("uses-sdk");
                    // MinSdkVersion stays null without a uses-sdk element, and is empty when that
                    // element has no android:minSdkVersion.
                    if (usesSdkNode != null)
                        MinSdkVersion = GetAttributeValueByName(usesSdkNode, "android:minSdkVersion");

                    XmlNode applicationNode = node.SelectSingleNode("application");
                    // Only the presence of application decides success; icon and label are empty
                    // strings when their attributes are absent.
                    if (applicationNode != null)
                    {
                        //获取应用程序图标
                        applicationIconResourceName = GetAttributeValueByName(applicationNode, "android:icon");
                        //获取应用程序名称
                        applicationLabelResourceName = GetAttributeValueByName(applicationNode, "android:label");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                applicationIconResourceName = string.Empty;
                applicationLabelResourceName = string.Empty;
                System.Diagnostics.Trace.WriteLine("DecodeManifest Error:" + ex.Message);
            }
            // Reached when parsing fails or the manifest or application element is missing;
            // properties assigned before that point keep their new values.
            return false;
        }

        /// <summary>
        /// 解码版本名称
        /// </summary>
        /// <param name="resTable">资源表</param>
        /// <param name="applicationVersionResourceName">"versionName"属性值</param>
        private void GetVersionName(ResTable resTable, string applicationVersionResourceName)
        {
            // The name comes from GetAttributeValueByName, which gives an empty string for a
            // missing attribute, so Length is safe here and an empty name skips resolution.
            if (applicationVersionResourceName.Length > 0)
            {
                // Only '@' references are resolved; a literal version name such as "1.2.3" is kept
                // as is.
                if (applicationVersionResourceName[0] == RES_PREFIX)
                {
                    //真实资源名称
                    //根据资源放置的文件夹来匹配相关语言、国家
                    string type, name;
                    // "@string/ver" becomes type "string" and name "ver"; a reference without a
                    // slash throws NotSupportedException, which Decode turns into false.
                    decodeResourceName(applicationVersionResourceName.Substring(1), out type, out name);
                    //默认取Main包名中的资源
                    ResPackage mainPkg = resTable.listMainPackages()[0];
                    ResType resType = mainPkg.getType(type);
                    ResResSpec spec = resType.getResSpec(name);
                    Dictionary<ResConfigFlags, ResResource>.ValueCollection resources = spec.listResources();
                    // Takes the value of whichever configuration the spec lists first, regardless
                    // of locale, and overwrites VersionName with its text.
                    foreach (ResResource res in resources)
                    {
                        ResStringValue resStringValue = res.Value as ResStringValue;
                        this.VersionName = resStringValue.ToString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 解码应用程序资源名称列表
        /// </summary>
        /// <param name="resTable">资源表</param>
        /// <param name="applicationLabelResourceName">AndroidManifest.xml中application/label节点中的android:label属性值</param>
        private void GetAppNameList(ResTable resTable, string applicationLabelResourceName)
        {
            // An absent label leaves AppNameList null, so GetAppName can only return
            // defaultAppName.
            if (applicationLabelResourceName.Length == 0)
            {
                AppNameList = null;
                return;
            }
            if (applicationLabelResourceName[0] != RES_PREFIX)
            {
                // A literal label becomes both the default name and the only list entry, keyed by
                // a Locale with empty language and country.
                defaultAppName = applicationLabelResourceName;
                AppNameList = new Dictionary<Locale, string>(1);
                AppNameList.Add(new Locale(null), applicationLabelResourceName);
                return;
            }
            //真实资源名称
            //根据资源放置的文件夹来匹配相关语言、国家
            string type, name;
            decodeResourceName(applicationLabelResourceName.Substring(1), out type, out name);
            //默认取Main包名中的资源
            ResPackage mainPkg = resTable.listMainPackages()[0];
            ResType resType = mainPkg.getType(type);
            ResResSpec spec = resType.getResSpec(name);
            Dictionary<ResConfigFlags, ResResource>.ValueCollection resources = spec.listResources();
            // Sized for one entry per configuration. Locale keys compare by reference, so two
            // configurations with the same language and country each get an entry.
            AppNameList = new Dictionary<Locale, string>(resources.Count);
            foreach (ResResource res in resources)
            {
                ResConfig config = res.getConfig();
                ResStringValue resStringValue = res.Value as ResStringValue;
                // Configurations whose value is not a string are skipped.
                if (resStringValue != null)
                {
                    String str = resStringValue.ToString();
                    // The unqualified configuration supplies defaultAppName, which GetAppName
                    // returns when no locale matches.
                    if (config.isDefault())
                    {
                        defaultAppName = str;
                    }
                    AppNameList.Add(new Locale(config.getFlags()), str);
                }
            }
        }

        /// <summary>
        /// 解码应用程序资源图标列表
        /// </summary>
        /// <param name="resTable">资源表</param>
        /// <param name="applicationIconResourceName">应用程序图标属性值资源名称</param>
        /// <param name="apkPackageDirectory">包目录</param>
        private void GetAppIconList(ResTable resTable, string applicationIconResourceName, ZipRODirectory apkPackageDirectory)
        {
            // A missing icon, or one that is not an '@' reference, leaves AppIconList null.
            if (applicationIconResourceName.Length == 0 ||
                applicationIconResourceName[0] != RES_PREFIX)
            {
                AppIconList = null;
                return;
            }

            //取消@符号后，如：drawable/sym_def_app_icon
            //根据资源放置的文件夹来匹配相关语言、国家
            string type, name;
            // "@mipmap/ic_launcher" splits into type "mipmap" and name "ic_launcher".
            decodeResourceName(applicationIconResourceName.Substring(1), out type, out name);
            //默认取Main包名中的资源
            ResPackage mainPkg = resTable.listMainPackages()[0];
            ResType resType = mainPkg.getType(type);
            ResResSpec spec = resType.getResSpec(name);
            Dictionary<ResConfigFlags, ResResource>.ValueCollection resources = spec.listResources();

            AppIconList = new Dictionary<string, byte[]>(resources.Count);
            foreach (ResResource res in resources)
            {
                ResConfig config = res.getConfig();
                // Each configuration's value names a file path inside the APK, which is read back
                // out of the same archive.
                ResFileValue resFileValue = res.Value as ResFileValue;
                string path = resFileValue.getPath();
                // GetFileInput rescans the archive from its start for every path; a path with no
                // matching entry gives null, and that configuration is skipped.
                using (MemoryStream stream = apkPackageDirectory.GetFileInput(path))
                {
                    if (stream != null)
                    {
                        byte[] buffer = stream.ToArray();
                        // The unqualified configuration's bytes become DefaultAppIcon, which the
                        // getter returns ahead of any density lookup.
                        if (config.isDefault())
                        {
                            DefaultAppIcon = buffer;
                        }
                        // Keyed by the configuration's string form. Dictionary.Add throws on a
                        // repeated key, and that exception makes Decode return false.
                        AppIconList.Add(config.ToString(), buffer);
                    }
                }
            }
        }

        /// <summary>
        /// 获取指定节点的属性值
        /// </summary>
        /// <param name="node">节点名称</param>
        /// <param name="attributeName">属性名称</param>
        /// <returns>属性值，不存在返回空字符串</returns>
        private string GetAttributeValueByName(XmlNode node, string attributeName)
        {
            // The indexer matches the qualified name, so "android:icon" is found only with that
            // exact prefix in the rendered text.
            XmlAttribute attr = node.Attributes[attributeName];
            if (attr != null)
            {
                return attr.Value;
            }
            // Returns an empty string instead of null, so callers can test Length without a null
            // check.
            return string.Empty;
        }

        /// <summary>
        /// 解码资源名称
        /// </summary>
        /// <param name="fullName">含类型的资源名称，例如：drawable/sym_def_app_icon</param>
        /// <param name="type">输出资源类型，例如：drawable</param>
        /// <param name="name">输出资源名称，例如：sym_def_app_icon</param>
        private static void decodeResourceName(string fullName, out string type, out string name)
        {
            int slashIndex = fullName.IndexOf('/');
            // Requires at least one character before the first slash. "string/a/b" gives type
            // "string" and name "a/b", while "/x" or "x" throws.
            if (slashIndex > 0)
            {
                type = fullName.Substring(0, slashIndex);
                name = fullName.Substring(slashIndex + 1);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 国家/地区/区域信息
        /// </summary>
        public class Locale
        {
            /// <summary>
            /// 语言
            /// </summary>
            private string language;
            /// <summary>
            /// 国家/地区
            /// </summary>
            private string country;

            /// <summary>
            /// 构建ApkDecoder.Locale实例
            /// </summary>
            /// <param name="flags">资源配置标志</param>
            internal Locale(ResConfigFlags flags)
            {
                // Null flags come from the literal-label path in GetAppNameList and give an empty
                // language, which never matches the non-empty language GetAppName requires.
                if (flags == null)
                {
                    this.Country = this.Language = string.Empty;
                }
                else
                {
                    // Language and country are built from the characters in the flags' language
                    // and country fields.
                    this.Language = new string(flags.language);
                    this.Country = new string(flags.country);
                }
            }

            /// <summary>
            /// 获取语言
            /// </summary>
            public string Language
            {
                get { return language; }
                private set { language = value; }
            }

            /// <summary>
            /// 获取国家/地区
            /// </summary>
            public string Country
            {
                get { return country; }
                private set { country = value; }
            }
        }
    }
}
