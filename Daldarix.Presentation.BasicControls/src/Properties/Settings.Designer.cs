namespace Daldarix.Presentation.BasicControls.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w" +
            "3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
            "\r\n  <string>#00FFFFFF</string>\r\n  <string>#00FFFFFF</string>\r\n  <string>#00" +
            "FFFFFF</string>\r\n  <string>#00FFFFFF</string>\r\n  <string>#00FFFFFF</string>" +
            "\r\n  <string>#00FFFFFF</string>\r\n  <string>#00FFFFFF</string>\r\n  <string>#00" +
            "FFFFFF</string>\r\n  <string>#00FFFFFF</string>\r\n  <string>#00FFFFFF</string>" +
            "\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection RecentColors {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentColors"]));
            }
            set {
                this["RecentColors"] = value;
            }
        }
    }
}
