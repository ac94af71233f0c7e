/*
 * Holds the fixed product identity and trial state for the console renderer, built once from the
 * command line. The constructor sets the publisher, the product and an empty flavour, reads the
 * trial switch, and builds a RenderingSettings from that flag and Int32.MaxValue. License stays
 * null until SetAcquiredLicense is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer;

namespace Daldarix.Applications.OfflineRendererConsole
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public class OfflineRendererConsoleProductSettings : IRenderingProductSettings, IProductSettings
	{
		//------------------------------------------------------------------------------------------------------------------
		// Interface methods
		//------------------------------------------------------------------------------------------------------------------
		private readonly RenderingSettings renderingSettings;
		public OfflineRendererConsoleProductSettings(ICommandLine commandLine)
		{
			PublisherName = "Daldarix";
			ProductName = "OfflineRendererConsole";
			ProductFlavour = string.Empty;
			// Only whether GetOption returns non-null matters here; the option's value is never
			// read.
			var isTrialMode = commandLine.GetOption("trial") != null;
			InTrialMode = isTrialMode;
			renderingSettings = new RenderingSettings(isTrialMode, Int32.MaxValue);
		}

		public void SetAcquiredLicense(ILicense acquiredLicense)
		{
			License = acquiredLicense;
		}

		public ILicense License { get; private set; }

		/// <summary>
		/// Each read builds a new empty list, so callers never share it, and anything they add to
		/// it is not kept.
		/// </summary>
		public List<IProductSettings> RelatedProducts { get { return new List<IProductSettings>(); } }

		public bool InTrialMode { get; private set; }

		public string ExeName { get { return Assembly.GetExecutingAssembly().GetName().Name; } }

		public string PublisherName { get; private set; }

		public string ProductName { get; private set; }

		public string ProductFlavour { get; private set; }

		public IRenderingSettings RenderingSettings { get { return renderingSettings; } }
	}
}
