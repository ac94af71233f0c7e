using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Applications.Visualize
{
	/// <summary>
	/// The SKU's name; no about movie, tutorial, update or help address is configured.
	/// </summary>
	public class VisualizeSkuSettings : ISkuSettings
	{
		public string ProductSkuFullName => ProductVersionUtil.PublisherProductVersionName;

		public Uri ProductAboutScreenBackgroundSource { get; set; }

		public Uri ProductTutorialSource => null;

		public Uri ProductBuildUpdateInfoUri => null;

		public string HelpUrl => null;
	}
}
