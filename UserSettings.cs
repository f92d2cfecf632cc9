/*
 * Holds per-user settings through ApplicationSettingsBase: Default is one synchronized instance
 * shared by every caller, and PictureOutputPath reads and writes the user-scoped value under that
 * key, starting as an empty string until a value is stored.
 */
namespace DORDARIO.DzIMAGE.DzImageViewer {
    
    
    // ユーザーごとに保存する設定（前回の出力先フォルダなど）
    public sealed class UserSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static UserSettings defaultInstance = ((UserSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new UserSettings())));
        
        public static UserSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PictureOutputPath {
            get {
                return ((string)(this["PictureOutputPath"]));
            }
            set {
                this["PictureOutputPath"] = value;
            }
        }
    }
}
