using System;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer;

namespace Daldarix.Applications.Visualize
{
	/// <summary>
	/// The main application with its own bootstrap context, which adds the product settings.
	/// </summary>
	public class VisualizeApplication : MainApplication
	{
		protected override IBootstrapBaseContext CreateBootstrapContext(IContextManager contextManager)
		{
			return contextManager.PromoteDefault<IVisualizeBootstrapContext>();
		}

		/// <summary>
		/// The product GUID MainApplication checks for another running variant; this product is it.
		/// </summary>
		protected override Guid ApplicationGuid => new Guid("b6d3c8e1-f327-4de6-93cf-f491268a6c2e");
	}
}
