using System.Reflection;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Rendering.ApplicationLayer.Contexts;

namespace Daldarix.Applications.Visualize
{
	/// <summary>
	/// The main application's bootstrap context: the application layer's one and the product
	/// settings, which the launch reads first (splash, licence).
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface IVisualizeBootstrapContext : IMainBootstrapContext
	{
		[Provides(typeof(IProductSettings))]
		[Provides(typeof(IRenderingProductSettings))]
		[Provides(typeof(IComposerProductSettings))]
		VisualizeProductSettings VisualizeProductSettings { get; }
	}
}
