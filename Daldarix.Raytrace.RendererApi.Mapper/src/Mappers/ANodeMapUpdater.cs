/*
 * Abstract base for node map updaters that holds the transactor and unique namer passed in and
 * forwards both kinds of transaction push to the transactor. Subclasses implement starting,
 * ceasing and destruction, and they set IsMapping themselves through its protected setter.
 */
using System.Windows.Threading;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
	/// <summary>
	/// Deriving from DispatcherObject ties each instance to the dispatcher of the thread that
	/// constructs it, so subclasses can check access with VerifyAccess.
	/// </summary>
	public abstract class ANodeMapUpdater : DispatcherObject, INodeMapUpdater
	{
		#region INodeMapUpdater members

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

		protected ANodeMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer)
		{
			this.transactor = transactor;
			this.uniqueNamer = uniqueNamer;
		}

		#endregion

		#region INodeMapUpdater members

		public bool IsMapping { get; protected set; }

		public abstract void StartMapping();

		public abstract void CeaseMapping();

		public abstract void Destroy(ITransactionApi trans);

		#endregion
	}
}
