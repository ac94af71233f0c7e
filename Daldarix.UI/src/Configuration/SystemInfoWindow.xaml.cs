/*
 * Provides a dialog that closes on OK and raises plain events for copy-to-clipboard and email,
 * leaving those actions to subscribers. It also defines immutable records for the data the dialog
 * shows. A SystemInfoDataContext holds sections; each section holds a title, a list of entries and
 * optionally GPU, renderer and rendering-method details. Each entry holds a name, a value, a
 * minimum and a capability level.
 */
namespace Daldarix.UI.Configuration {

    public partial class SystemInfoWindow : Daldarix.Presentation.BasicControls.WindowBase {
        /// <summary>
        /// Raised by the copy button's handler. The window copies nothing itself, so with no
        /// subscriber the click has no effect.
        /// </summary>
        public event System.EventHandler CopyToClipboardClicked;

        /// <summary>
        /// Raised when the send-by-email button is clicked; the window sends nothing itself.
        /// </summary>
        public event System.EventHandler SendEmailClicked;

        public SystemInfoWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// These handlers are attached by the markup that InitializeComponent loads. OK closes the
        /// window through the base class without raising either event.
        /// </summary>
        private void okButton_Clicked(object sender, System.Windows.RoutedEventArgs args) {
            base.Close();
        }

        private void copyToClipboard_Clicked(object sender, System.Windows.RoutedEventArgs args) {
            CopyToClipboardClicked?.Invoke(this, System.EventArgs.Empty);
        }

        private void sendEmail_Clicked(object sender, System.Windows.RoutedEventArgs args) {
            SendEmailClicked?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public class SystemInfoEntry {
        /// <summary>
        /// Value and MinValue are typed object so any kind of value can be shown. Nothing here
        /// compares them or checks Value against MinValue.
        /// </summary>
        public SystemInfoEntry(string name, object value, object minValue, Daldarix.Common.Base.Diagnostics.CapabilityLevel level) {
            Name = name;
            Value = value;
            MinValue = minValue;
            Level = level;
        }
        public string Name { get; }
        public object Value { get; }
        public object MinValue { get; }
        public Daldarix.Common.Base.Diagnostics.CapabilityLevel Level { get; }
    }

    public class SystemInfoSection {
        /// <summary>
        /// This constructor leaves Gpu and RenderEngine null and RenderMode at the enum's default
        /// value, so code reading a section must allow for those unset members.
        /// </summary>
        public SystemInfoSection(string title, System.Collections.Generic.IList<SystemInfoEntry> entries) {
            Title = title;
            Entries = entries;
        }
        public SystemInfoSection(string title, System.Collections.Generic.IList<SystemInfoEntry> entries, Daldarix.Common.Base.Diagnostics.IGpuInfo gpu, Daldarix.Common.Interfaces.Raytrace.IRendererApi renderEngine, Daldarix.Common.Interfaces.System.RenderingMethodEnum renderMode) {
            Title = title;
            Entries = entries;
            Gpu = gpu;
            RenderEngine = renderEngine;
            RenderMode = renderMode;
        }
        public string Title { get; }
        public System.Collections.Generic.IList<SystemInfoEntry> Entries { get; }
        public Daldarix.Common.Base.Diagnostics.IGpuInfo Gpu { get; }
        public Daldarix.Common.Interfaces.Raytrace.IRendererApi RenderEngine { get; }
        public Daldarix.Common.Interfaces.System.RenderingMethodEnum RenderMode { get; }
    }

    public class SystemInfoDataContext {
        /// <summary>
        /// The sequence is stored as given, without copying or enumerating it, so a lazily built
        /// sequence runs again each time it is enumerated.
        /// </summary>
        public SystemInfoDataContext(System.Collections.Generic.IEnumerable<SystemInfoSection> sections) {
            Sections = sections;
        }
        public System.Collections.Generic.IEnumerable<SystemInfoSection> Sections { get; }
    }

}
