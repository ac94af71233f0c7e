/*
 * Abstract base for node mappers with the same shape as the updater base. It keeps the transactor
 * and unique namer, publishes both, and forwards both kinds of transaction push. Subclasses
 * implement StartMapping, CeaseMapping and Destroy and keep IsMapping current through its
 * protected setter.
 */
using System.Windows.Threading;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
	public abstract class ANodeMapper : DispatcherObject, INodeMapper
	{
		#region INodeMapper members

		readonly ITransactor transactor;
		public ITransactor Transactor => transactor;

		public ITransactionApi PushTransaction()
		{
			return transactor.PushTransaction();
		}

		public ITransactionApi PushNonBroadcastTransaction()
		{
			return transactor.PushNonBroadcastTransaction();
		}

		readonly IUniqueNamer uniqueNamer;
		public IUniqueNamer UniqueNamer => uniqueNamer;

		#endregion

		#region ctors and dtor

		protected ANodeMapper(ITransactor transactor, IUniqueNamer uniqueNamer)
		{
			this.transactor = transactor;
			this.uniqueNamer = uniqueNamer;
		}

		#endregion

		#region INodeMapper members

		/// <summary>
		/// Stays false until a subclass sets it.
		/// </summary>
		public bool IsMapping { get; protected set; }

		public abstract void StartMapping();

		public abstract void CeaseMapping();

		public abstract void Destroy(ITransactionApi trans);

		#endregion
	}
}
