/*
 * Adapts a delegate to IValueProducer: Produce passes the production context to the stored
 * delegate and returns its result, or returns false when the delegate is null.
 */
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
	public class DelegatedValueProducer : IValueProducer
	{
		#region Private Members

		private readonly ProductionDelegate productionDelegate;

		#endregion Private Members

		#region Ctor

		public DelegatedValueProducer(ProductionDelegate productionDelegate)
		{
			this.productionDelegate = productionDelegate;
		}
		#endregion Ctor

		#region IValueProducer Implementation

		public bool Produce(IShaderValueProductionContext context)
		{
			return productionDelegate != null && productionDelegate(context);
		}
		#endregion IValueProducer Implementation
	}
}
