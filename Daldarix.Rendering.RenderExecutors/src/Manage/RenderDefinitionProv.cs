namespace Daldarix.Rendering.RenderExecutors.Manage {
	using Daldarix.Cloud.Common;
	using Daldarix.Common.Interfaces.Framework;
	using Daldarix.Common.Interfaces.RenderOutputSettings;
	using Daldarix.Common.Interfaces.Raytrace;
	using Daldarix.RenderOutputSettings.Settings;

	/// <summary>
	/// Provider of the current RenderOutputSettings
	/// </summary>
	public class RenderDefinitionProv : IRenderDefinitionProv {
		/// <summary>
		/// Starts with default settings and device configuration; either can be replaced later
		/// through its setter.
		/// </summary>
		public RenderDefinitionProv() {
			RenderOutputSettings = new RenderOutputSettings();
			DeviceConfiguration = new RenderDeviceConfiguration();
		}

		/// <summary>
		/// Holds render settings like output sizes and quality.
		/// </summary>
		public IRenderOutputSettings RenderOutputSettings {
			get;
			set;
		}

		public IRenderDeviceConfiguration DeviceConfiguration {
			get;
			set;
		}


	}
}
