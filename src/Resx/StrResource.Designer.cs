namespace DordaTia.Resx {
    /// <summary>
    ///   一個強型別的資源類別，用於查詢當地語系的字串等等。
    /// </summary>
    // 此類別是透過 StronglyTypedResourceBuilder
    // 類別，由 ResGen 或 Visual Studio 這類工具自動產生。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // 搭配 /str 選項，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StrResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StrResource() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DordaTia.Resx.StrResource", typeof(StrResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對
        ///   所有資源查閱執行以及使用這個強型別的資源類別。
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
        
        public static string alreadyLatestFW {
            get {
                return ResourceManager.GetString("alreadyLatestFW", resourceCulture);
            }
        }
        
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        public static string checkUpdateDevice {
            get {
                return ResourceManager.GetString("checkUpdateDevice", resourceCulture);
            }
        }
        
        public static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }
        
        public static string deviceHadUpgraded {
            get {
                return ResourceManager.GetString("deviceHadUpgraded", resourceCulture);
            }
        }
        
        public static string devVersion {
            get {
                return ResourceManager.GetString("devVersion", resourceCulture);
            }
        }
        
        public static string driverInstallationFailed {
            get {
                return ResourceManager.GetString("driverInstallationFailed", resourceCulture);
            }
        }
        
        public static string exit {
            get {
                return ResourceManager.GetString("exit", resourceCulture);
            }
        }
        
        public static string guideMsg {
            get {
                return ResourceManager.GetString("guideMsg", resourceCulture);
            }
        }
        
        public static string laptopNeedPower {
            get {
                return ResourceManager.GetString("laptopNeedPower", resourceCulture);
            }
        }
        
        public static string latestVersion {
            get {
                return ResourceManager.GetString("latestVersion", resourceCulture);
            }
        }
        
        public static string next {
            get {
                return ResourceManager.GetString("next", resourceCulture);
            }
        }
        
        public static string notPowerOffOrUnplug {
            get {
                return ResourceManager.GetString("notPowerOffOrUnplug", resourceCulture);
            }
        }
        
        public static string noUpdateRequired {
            get {
                return ResourceManager.GetString("noUpdateRequired", resourceCulture);
            }
        }
        
        public static string pleaseNote {
            get {
                return ResourceManager.GetString("pleaseNote", resourceCulture);
            }
        }
        
        public static string plugMicrophone {
            get {
                return ResourceManager.GetString("plugMicrophone", resourceCulture);
            }
        }
        
        public static string replugDevice {
            get {
                return ResourceManager.GetString("replugDevice", resourceCulture);
            }
        }
        
        public static string retry {
            get {
                return ResourceManager.GetString("retry", resourceCulture);
            }
        }
        
        public static string shutdowmIxtelinApp {
            get {
                return ResourceManager.GetString("shutdowmIxtelinApp", resourceCulture);
            }
        }
        
        public static string switchtopc {
            get {
                return ResourceManager.GetString("switchtopc", resourceCulture);
            }
        }
        
        public static string title {
            get {
                return ResourceManager.GetString("title", resourceCulture);
            }
        }
        
        public static string update {
            get {
                return ResourceManager.GetString("update", resourceCulture);
            }
        }
        
        public static string updateFailed {
            get {
                return ResourceManager.GetString("updateFailed", resourceCulture);
            }
        }
        
        public static string updateRequired {
            get {
                return ResourceManager.GetString("updateRequired", resourceCulture);
            }
        }
        
        public static string updateRetry {
            get {
                return ResourceManager.GetString("updateRetry", resourceCulture);
            }
        }
        
        public static string updateSuccessful {
            get {
                return ResourceManager.GetString("updateSuccessful", resourceCulture);
            }
        }
        
        public static string updating {
            get {
                return ResourceManager.GetString("updating", resourceCulture);
            }
        }
    }
}
