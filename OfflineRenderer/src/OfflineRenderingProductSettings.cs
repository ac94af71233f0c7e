/*
 * Supplies product identity and rendering settings for the offline renderer, fixed from the
 * command line when constructed. Trial mode is read once from the "trial" option and passed into
 * the rendering settings object that RenderingSettings exposes. License stays null until
 * SetAcquiredLicense is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Applications.OfflineRenderer
{
	/// <summary>
	/// This class holds settings that are specific to the offline rendering app.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class OfflineRenderingProductSettings : IRenderingProductSettings
	{
		#region Private Members

		private readonly Daldarix.Rendering.ApplicationLayer.RenderingSettings renderingSettings;

		#endregion

		#region Constructors

		public OfflineRenderingProductSettings(ICommandLine commandLine)
		{
			PublisherName = ProductVersionUtil.PublisherName;
			ProductName = "Visualize OfflineRenderer";
			ProductFlavour = string.Empty;

			// True whenever GetOption returns anything non-null for "trial", whatever the option's
			// value; it cannot change after construction.
			InTrialMode = commandLine.GetOption("trial") != null;

			// The settings are built once here with the trial flag and shared for the object's
			// lifetime through the RenderingSettings property.
			renderingSettings = new Rendering.ApplicationLayer.RenderingSettings(InTrialMode, int.MaxValue);
		}

		#endregion

		#region IProductSettings Members

		public void SetAcquiredLicense(Daldarix.Common.Interfaces.Licensing.ILicense acquiredLicense)
		{
			License = acquiredLicense;
		}

		public Daldarix.Common.Interfaces.Licensing.ILicense License
		{
			get;
			private set;
		}

		public List<IProductSettings> RelatedProducts
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public bool InTrialMode
		{
			get; private set;
		}

		/// <summary>
		/// Read from the executing assembly on every access instead of being stored.
		/// </summary>
		public string ExeName
		{
			get { return Assembly.GetExecutingAssembly().GetName().Name; }
		}

		public string PublisherName
		{
			get;
			private set;
		}

		public string ProductName
		{
			get;
			private set;
		}

		public string ProductFlavour
		{
			get;
			private set;
		}

		#endregion

		#region IRenderingProductSettings Members

		public IRenderingSettings RenderingSettings
		{
			get { return renderingSettings; }
		}

		#endregion
	}
}
