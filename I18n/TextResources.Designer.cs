namespace DORDARIO.DzIMAGE.DzImageViewer.I18n {
    /// <summary>
    ///   画面に表示する文字列を検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TextResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TextResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DORDARIO.DzIMAGE.DzImageViewer.I18n.TextResources", typeof(TextResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   ResourceService.InitializeLanguage が設定します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string s002_c99_no0001 { get { return ResourceManager.GetString("s002_c99_no0001", resourceCulture); } }
        public static string s002_c99_no0002 { get { return ResourceManager.GetString("s002_c99_no0002", resourceCulture); } }
        public static string s002_c99_no1001 { get { return ResourceManager.GetString("s002_c99_no1001", resourceCulture); } }
        public static string s002_c99_no1002 { get { return ResourceManager.GetString("s002_c99_no1002", resourceCulture); } }
        public static string s013_c04_no0001 { get { return ResourceManager.GetString("s013_c04_no0001", resourceCulture); } }
        public static string s016_c03_no0001 { get { return ResourceManager.GetString("s016_c03_no0001", resourceCulture); } }
        public static string s016_c04_no0001 { get { return ResourceManager.GetString("s016_c04_no0001", resourceCulture); } }
        public static string s016_c04_no0002 { get { return ResourceManager.GetString("s016_c04_no0002", resourceCulture); } }
        public static string s016_c04_no0003 { get { return ResourceManager.GetString("s016_c04_no0003", resourceCulture); } }
        public static string s016_c04_no0003b { get { return ResourceManager.GetString("s016_c04_no0003b", resourceCulture); } }
        public static string s016_c04_no0004 { get { return ResourceManager.GetString("s016_c04_no0004", resourceCulture); } }
        public static string s016_c04_no0004b { get { return ResourceManager.GetString("s016_c04_no0004b", resourceCulture); } }
        public static string s016_c04_no0005 { get { return ResourceManager.GetString("s016_c04_no0005", resourceCulture); } }
        public static string s016_c04_no0006 { get { return ResourceManager.GetString("s016_c04_no0006", resourceCulture); } }
        public static string s016_c04_no0007 { get { return ResourceManager.GetString("s016_c04_no0007", resourceCulture); } }
        public static string s016_c05_no0001 { get { return ResourceManager.GetString("s016_c05_no0001", resourceCulture); } }
        public static string s016_c05_no0002 { get { return ResourceManager.GetString("s016_c05_no0002", resourceCulture); } }
        public static string s019_c01_no0001 { get { return ResourceManager.GetString("s019_c01_no0001", resourceCulture); } }
        public static string s019_c02_no0001 { get { return ResourceManager.GetString("s019_c02_no0001", resourceCulture); } }
        public static string s019_c03_no0001 { get { return ResourceManager.GetString("s019_c03_no0001", resourceCulture); } }
        public static string s019_c04_no0001 { get { return ResourceManager.GetString("s019_c04_no0001", resourceCulture); } }
        public static string s019_c04_no0002 { get { return ResourceManager.GetString("s019_c04_no0002", resourceCulture); } }
        public static string s019_c04_no0003 { get { return ResourceManager.GetString("s019_c04_no0003", resourceCulture); } }
        public static string s099_c01_no0002 { get { return ResourceManager.GetString("s099_c01_no0002", resourceCulture); } }
        public static string s099_c01_no0003 { get { return ResourceManager.GetString("s099_c01_no0003", resourceCulture); } }
        public static string s099_c01_no0004 { get { return ResourceManager.GetString("s099_c01_no0004", resourceCulture); } }
    }
}
