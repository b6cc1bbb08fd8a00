using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// The switch the program's settings are read under.
    /// </summary>
    public enum SwitchNames
    {
        MasterSwitch
    }

    /// <summary>
    /// The program's settings, read from its IniConfig.xml: one element per group under the root,
    /// one child element per setting (e.g. IniConfig/Drivers/ADBPath). A setting that is missing
    /// takes its default; a setting that is changed is written back to the file.
    /// </summary>
    public class ZalrelinConfig
    {
        private static ZalrelinConfig appConfig;
        private static string appPath;

        private readonly string configFile;
        private readonly XmlDocument document = new XmlDocument();
        private readonly SwitchNames switchName;
        private readonly int productId;
        private readonly string productKey;

        /// <summary>
        /// Reads the file; a missing file gives every setting its default and is created by the
        /// first change.
        /// </summary>
        public ZalrelinConfig(string configFile, SwitchNames switchName, int productId, string productKey)
        {
            this.configFile = configFile;
            this.switchName = switchName;
            this.productId = productId;
            this.productKey = productKey;
            if (File.Exists(configFile))
                document.Load(configFile);
            if (document.DocumentElement == null)
                document.AppendChild(document.CreateElement("IniConfig"));

            this.Drivers = new DriversConfig(this);
            this.Logger = new LoggerConfig(this);
            this.Converter = new ConverterConfig(this);
            this.System = new SystemConfig(this);
            this.WorkingDirectory = new WorkingDirectoryConfig(this);
            this.PhoneTransfer = new PhoneTransferConfig(this);
        }

        /// <summary>
        /// The settings the program runs with.
        /// </summary>
        public static ZalrelinConfig AppConfig
        {
            get { return appConfig; }
            set { appConfig = value; }
        }

        /// <summary>
        /// The program's resource folder; relative paths in the settings start from it (from the
        /// settings file's folder while it is not set).
        /// </summary>
        public static string AppPath
        {
            get { return appPath; }
            set { appPath = value; }
        }

        /// <summary>
        /// The program's own data folder (settings, logs, caches).
        /// </summary>
        public static string MyAppDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MobileTrans"); }
        }

        public DriversConfig Drivers { get; private set; }
        public LoggerConfig Logger { get; private set; }
        public ConverterConfig Converter { get; private set; }
        public SystemConfig System { get; private set; }
        public WorkingDirectoryConfig WorkingDirectory { get; private set; }
        public PhoneTransferConfig PhoneTransfer { get; private set; }

        /// <summary>
        /// Writes the settings back to their file.
        /// </summary>
        internal void Save()
        {
            lock (document)
                document.Save(configFile);
        }

        internal string GetValue(string group, string name)
        {
            lock (document)
            {
                XmlElement groupElement = document.DocumentElement[group];
                XmlElement setting = groupElement == null ? null : groupElement[name];
                return setting == null ? null : setting.InnerText.Trim();
            }
        }

        internal void SetValue(string group, string name, string value)
        {
            lock (document)
            {
                XmlElement groupElement = document.DocumentElement[group];
                if (groupElement == null)
                    groupElement = (XmlElement)document.DocumentElement.AppendChild(document.CreateElement(group));
                XmlElement setting = groupElement[name];
                if (setting == null)
                    setting = (XmlElement)groupElement.AppendChild(document.CreateElement(name));
                setting.InnerText = value;
                Save();
            }
        }

        internal string ResolvePath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
                return path;
            string baseDir = AppPath;
            if (string.IsNullOrEmpty(baseDir))
                baseDir = Path.GetDirectoryName(Path.GetFullPath(configFile));
            return Path.Combine(baseDir, path);
        }
    }

    /// <summary>
    /// The settings file of the program that runs: IniConfig.saveConfigFile writes it back.
    /// </summary>
    public static class IniConfig
    {
        public static void saveConfigFile()
        {
            if (ZalrelinConfig.AppConfig != null)
                ZalrelinConfig.AppConfig.Save();
        }
    }

    /// <summary>
    /// A group of settings: the element of its name under the root of IniConfig.xml.
    /// </summary>
    public abstract class ConfigGroup
    {
        private readonly ZalrelinConfig config;
        private readonly string name;

        protected ConfigGroup(ZalrelinConfig config, string name)
        {
            this.config = config;
            this.name = name;
        }

        protected string GetString(string key, string def)
        {
            string value = config.GetValue(name, key);
            return value == null ? def : value;
        }

        protected bool GetBool(string key, bool def)
        {
            bool value;
            return bool.TryParse(GetString(key, null), out value) ? value : def;
        }

        /// <summary>
        /// A path setting: an empty one stays empty, a relative one starts from AppPath.
        /// </summary>
        protected string GetPath(string key)
        {
            return config.ResolvePath(GetString(key, string.Empty));
        }

        protected void SetString(string key, string value)
        {
            config.SetValue(name, key, value);
        }

        protected void SetBool(string key, bool value)
        {
            SetString(key, value ? "true" : "false");
        }

        protected int GetInt(string key, int def)
        {
            int value;
            return int.TryParse(GetString(key, null), out value) ? value : def;
        }

        protected DateTime GetTime(string key, DateTime def)
        {
            DateTime value;
            return DateTime.TryParse(GetString(key, null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value) ? value : def;
        }

        protected void SetTime(string key, DateTime value)
        {
            SetString(key, value.ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
