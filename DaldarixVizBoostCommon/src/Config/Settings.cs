/*
 * Exposes the VizBoost user settings through one shared instance. Each property reads or writes
 * the base indexer under its own name, so a setting's key is always its property name and renaming
 * a property changes the stored key. A value assigned through a setter lives only in memory until
 * Save is called on the base class, which persists user-scoped values per user.
 */
namespace Daldarix.VizBoost.Common.Config {
    
    
    /// <summary>
    /// The VizBoost service's user settings: the Iray Bridge and cluster configuration, the web UI
    /// port (0 takes VizBoostCommonParameters.VizBoostWebUiHttpPort) and its culture.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.7.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that threads reading or writing settings through
        /// Default are serialized. The instance is built once, when the type is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every caller shares this one instance, so a value set through it is seen by all readers
        /// in the process.
        /// </summary>
        public static Settings Default {
            get => defaultInstance;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8091")]
        public int BridgePort {
            // The indexer returns object. The cast unboxes a value the settings provider has
            // already converted from its stored text, so the default text 8091 arrives as an int.
            get => ((int)(this["BridgePort"]));
            set => this["BridgePort"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TcpWithDiscovery")]
        public ConfigEnums.IrayClusterDiscoveryMode ClusterDiscoveryMode {
            // The default text TcpWithDiscovery is converted to the enum member of that name, so
            // renaming that member would break loading the default.
            get => ((ConfigEnums.IrayClusterDiscoveryMode)(this["ClusterDiscoveryMode"]));
            set => this["ClusterDiscoveryMode"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ClusterRemoteAddress {
            get => ((string)(this["ClusterRemoteAddress"]));
            set => this["ClusterRemoteAddress"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ClusterRemoteAddressTCP {
            get => ((string)(this["ClusterRemoteAddressTCP"]));
            set => this["ClusterRemoteAddressTCP"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ClusterLocalInterfacePort {
            get => ((int)(this["ClusterLocalInterfacePort"]));
            set => this["ClusterLocalInterfacePort"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ClusterName {
            get => ((string)(this["ClusterName"]));
            set => this["ClusterName"] = value;
        }
        
        /// <summary>
        /// Unlike its neighbours, this setting declares no default value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection ClusterTCPExplicitHosts {
            get => ((global::System.Collections.Specialized.StringCollection)(this["ClusterTCPExplicitHosts"]));
            set => this["ClusterTCPExplicitHosts"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public string UICulture {
            // The default is a culture name, en-US, kept as a plain string; it is not converted to
            // a CultureInfo here.
            get => ((string)(this["UICulture"]));
            set => this["UICulture"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BoostWebUiPort {
            // The default 0 is stored as it is; this getter does no substitution of its own.
            get => ((int)(this["BoostWebUiPort"]));
            set => this["BoostWebUiPort"] = value;
        }
    }
}
