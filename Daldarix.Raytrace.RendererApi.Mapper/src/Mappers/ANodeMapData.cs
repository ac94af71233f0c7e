/*
 * Abstract base for node map data that keeps the transactor and unique namer given at construction
 * and exposes them to subclasses only. Its two push methods forward to the transactor's matching
 * calls. Each subclass supplies Destroy, which receives the transaction it should work in.
 */
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
	public abstract class ANodeMapData : INodeMapData
	{
		#region protected members

		readonly ITransactor transactor;
		protected ITransactor Transactor => transactor;

		protected ITransactionApi PushTransaction()
		{
			return transactor.PushTransaction();
		}
		
		protected ITransactionApi PushNonBroadcastTransaction()
		{
			return transactor.PushNonBroadcastTransaction();
		}
		
		readonly IUniqueNamer uniqueNamer;
		protected IUniqueNamer UniqueNamer => uniqueNamer;

		#endregion

		#region ctors and dtor

		protected ANodeMapData(ITransactor transactor, IUniqueNamer uniqueNamer)
		{
			this.transactor = transactor;
			this.uniqueNamer = uniqueNamer;
		}

		#endregion

		#region INodeMapData members

		public abstract void Destroy(ITransactionApi trans);

		#endregion
	}
}
