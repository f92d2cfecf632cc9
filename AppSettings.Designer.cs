namespace DORDARIO.DzIMAGE.DzImageViewer {
    using System.Configuration;
    using System;
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    public sealed class AppSettings : global::System.Configuration.ApplicationSettingsBase {
        
        public string DBFileName { get; set; } = "db_dzimageviewerc.sqlite3";

        private string _datadir = null;

        public AppSettings() {
        }
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
        }

        public string ImageFileDir { get { return System.IO.Path.Combine(Default.DataDir, "image"); } }
        public string MultiImageFileDir { get { return System.IO.Path.Combine(Default.DataDir, "multiviewimage" ); } }
        public string ThumbnailImageFileDir { get { return System.IO.Path.Combine(Default.DataDir, "thumbnail"); } }
        public string TemporaryDir { get { return System.IO.Path.Combine(Default.DataDir, "temp"); } }

        public string DBFileDir { get { return System.IO.Path.Combine(Default.DataDir, "db"); } }
        public string DBFileFullPath { get { return System.IO.Path.Combine(DBFileDir, DBFileName); } }
        public string DBFilePassword { get { return "<DB_PASSWORD>"; } }

        ConnectionStringSettings css { get { return ConfigurationManager.ConnectionStrings[0]; } }
        public string ProviderName { get { return css.ProviderName; } }
        public string ConnectionString_NoPassword { get { return string.Format(css.ConnectionString, "\"" + DBFileFullPath.Replace("\\\\", "\\\\\\\\") + "\""); } }
        public string ConnectionString { get { return ConnectionString_NoPassword + "password=" + DBFilePassword + ";"; } }

        public string OperationLogDir { get { return System.IO.Path.Combine(Default.DataDir, "log", "operation"); } }
        public string DebugLogDir { get { return System.IO.Path.Combine(Default.DataDir, "log" , "debug" ); } }

        //論理データディレクトリ
        public string DataDir {
            get {
                if (_datadir == null) {
                    System.Configuration.Configuration c = DataDirConfiguration;
                    if (!c.HasFile) { if (!UpdateDataDirConfiguration()) return null; else c = DataDirConfiguration; }
                    _datadir = c.AppSettings.Settings[Default.DataDirConfigKey].Value;
                }
                return _datadir;
            }
            set { _datadir = value; }
        }

        System.Configuration.Configuration DataDirConfiguration {
            get {
                string exconfig = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Default.DataDirConfigFile);
                var exconfigmap = new ExeConfigurationFileMap { ExeConfigFilename = exconfig };
                return System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(exconfigmap, ConfigurationUserLevel.None);
            }
        }

        public bool UpdateDataDirConfiguration() { return UpdateDataDirConfiguration(Default.DefaultDataDir); }
        public bool UpdateDataDirConfiguration(string data_dir) {
            bool ret = false;
            //管理者権限あり
            if (IsAdministrator) {
                try {
                    var c = Default.DataDirConfiguration;
                    c.AppSettings.Settings.Remove(Default.DataDirConfigKey);
                    c.AppSettings.Settings.Add(Default.DataDirConfigKey, data_dir);
                    c.Save();
                    Default.DataDir = null;
                    ret = true;
                }
                catch { }
                return ret;
            }
            //管理者権限なし
            else {
                try {
                    var co = Default.DataDirConfiguration;
                    string f_config = co.FilePath;
                    var doc = new System.Xml.XmlDocument();
                    doc.XmlResolver = null;
                    if (co.HasFile) {
                        doc.Load(f_config);
                        var node = doc.SelectSingleNode(string.Format("/configuration/appSettings/add[@key='{0}']", Default.DataDirConfigKey));
                        node.Attributes["value"].Value = data_dir;
                    }
                    else {
                        doc.AppendChild(doc.CreateXmlDeclaration("1.0","utf-8",null));
                        var rootnode = doc.CreateElement("configuration"); doc.AppendChild(rootnode);
                        var appsettingnode = doc.CreateElement("appSettings"); rootnode.AppendChild(appsettingnode);
                        var addnode = doc.CreateElement("add");
                        addnode.SetAttribute("key", Default.DataDirConfigKey);
                        addnode.SetAttribute("value", data_dir);
                        appsettingnode.AppendChild(addnode);
                    }
                    string f_dir = co.HasFile ? Default.TemporaryDir : System.IO.Path.Combine(Default.DefaultDataDir, "temp");
                    string f_xml = System.IO.Path.Combine(f_dir, System.IO.Path.GetFileName(f_config));
                    if (!System.IO.Directory.Exists(f_dir)) System.IO.Directory.CreateDirectory(f_dir);
                    doc.Save(f_xml);
                    //ファイルコピー権限昇格実行
                    var psi = new System.Diagnostics.ProcessStartInfo();
                    psi.FileName = Environment.GetEnvironmentVariable("COMSPEC");
                    psi.Arguments = $@"/c copy /Y ""{f_xml}"" ""{f_config}""";
                    psi.Verb = "runas";
                    try {
                        using (var p = System.Diagnostics.Process.Start(psi)) {
                            p.WaitForExit();
                            ret = p.ExitCode == 0;
                        }
                        if(ret)Default.DataDir = null;
                    } catch { }
                    //temp配下のXMLファイルを削除
                    try { System.IO.File.Delete(f_xml); } catch { }
                }
                catch { }
                return ret;
            }
        }

        public bool IsAdministrator { get { var wp = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()); return wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator); } }

        public string Locale {
            get {
                string exconfig = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Default.LocaleConfigFile);
                var exconfigmap = new ExeConfigurationFileMap { ExeConfigFilename = exconfig };
                var c = ConfigurationManager.OpenMappedExeConfiguration(exconfigmap, ConfigurationUserLevel.None);
                return c.HasFile ? c.AppSettings.Settings[Default.LocaleConfigKey].Value : null;
            }
        }

        public static AppSettings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableDebugLog {
            get {
                return ((bool)(this["EnableDebugLog"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DataDir.config")]
        public string DataDirConfigFile {
            get {
                return ((string)(this["DataDirConfigFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DataDir")]
        public string DataDirConfigKey {
            get {
                return ((string)(this["DataDirConfigKey"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Locale.config")]
        public string LocaleConfigFile {
            get {
                return ((string)(this["LocaleConfigFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Locale")]
        public string LocaleConfigKey {
            get {
                return ((string)(this["LocaleConfigKey"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"C:\Users\Public\DORDARIO\DzImageViewerC\DzImageViewer")]
        public string DefaultDataDir {
            get {
                return ((string)(this["DefaultDataDir"]));
            }
        }

        private static AppSettings defaultInstance = ((AppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AppSettings())));
    }
}
