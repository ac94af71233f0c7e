namespace Daldarix.Rendering.ApplicationLayer.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentDocuments {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentDocuments"]));
            }
            set {
                this["RecentDocuments"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("localhost")]
        public string QueueHost {
            get {
                return ((string)(this["QueueHost"]));
            }
            set {
                this["QueueHost"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("render-export.example")]
        public string ExportToRealityServerHostName {
            get {
                return ((string)(this["ExportToRealityServerHostName"]));
            }
            set {
                this["ExportToRealityServerHostName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportToRealityServerExportFolder {
            get {
                return ((string)(this["ExportToRealityServerExportFolder"]));
            }
            set {
                this["ExportToRealityServerExportFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("localhost")]
        public string ViewerHostName {
            get {
                return ((string)(this["ViewerHostName"]));
            }
            set {
                this["ViewerHostName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0")]
        public global::System.Windows.Size RenderProfilesWindowSize {
            get {
                return ((global::System.Windows.Size)(this["RenderProfilesWindowSize"]));
            }
            set {
                this["RenderProfilesWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("24")]
        public int NumberOfRecentDocumentsToStore {
            get {
                return ((int)(this["NumberOfRecentDocumentsToStore"]));
            }
            set {
                this["NumberOfRecentDocumentsToStore"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int LastSplashImage {
            get {
                return ((int)(this["LastSplashImage"]));
            }
            set {
                this["LastSplashImage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SplashBackground {
            get {
                return ((string)(this["SplashBackground"]));
            }
            set {
                this["SplashBackground"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastTipOfTheDayIndex {
            get {
                return ((int)(this["LastTipOfTheDayIndex"]));
            }
            set {
                this["LastTipOfTheDayIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastTutorialIndex {
            get {
                return ((int)(this["LastTutorialIndex"]));
            }
            set {
                this["LastTutorialIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection PinnedRecentDocuments {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PinnedRecentDocuments"]));
            }
            set {
                this["PinnedRecentDocuments"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://cloud-library.example")]
        public string CloudLibraryServerUrl {
            get {
                return ((string)(this["CloudLibraryServerUrl"]));
            }
            set {
                this["CloudLibraryServerUrl"] = value;
            }
        }
    }
}
