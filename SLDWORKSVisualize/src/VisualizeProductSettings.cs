using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer;
using Daldarix.Rendering.ApplicationLayer.FeaturePacks;

namespace Daldarix.Applications.Visualize
{
	/// <summary>
	/// The main application's product settings: its names, the licence the launch acquires, the
	/// rendering settings, the SKU and the feature set. "-trial" on the command line is the trial mode.
	/// Its related products hold the queue server's, when that program lies beside it.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class VisualizeProductSettings : IComposerProductSettings
	{
		private readonly RenderingSettings renderingSettings;

		public VisualizeProductSettings(ICommandLine commandLine)
		{
			InTrialMode = commandLine.GetOption("trial") != null;
			renderingSettings = new RenderingSettings(InTrialMode, int.MaxValue);
			SkuSettings = new VisualizeSkuSettings();
			FeatureSettings = new VisualizeFeatureSettings(InTrialMode);
			RelatedProductsHelper.CheckAndAddQueueService(RelatedProducts);
		}

		public void SetAcquiredLicense(ILicense acquiredLicense)
		{
			License = acquiredLicense;
		}

		public ILicense License { get; private set; }

		public List<IProductSettings> RelatedProducts { get; } = new List<IProductSettings>();

		public bool InTrialMode { get; }

		public string ExeName => Assembly.GetExecutingAssembly().GetName().Name;

		public string PublisherName => ProductVersionUtil.PublisherName;

		public string ProductName => ProductVersionUtil.ProductName;

		/// <summary>
		/// No edition suffix; the launch shows the licence's flavour once it is known.
		/// </summary>
		public string ProductFlavour => string.Empty;

		public IRenderingSettings RenderingSettings => renderingSettings;

		public string DefaultContentFolderName => ProductVersionUtil.PublisherProductName;

		public ISkuSettings SkuSettings { get; }

		public IFeatureSettings FeatureSettings { get; }
	}
}
