using System.Windows.Threading;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
	/// <summary>
	/// This is the base class that encapsulates the synchronization of the base class <c>CRoot</c>
	/// and the neuray scene graph layer class <c>ISCENEPREPARER</c>.
	/// 
	/// There is sometimes a one to one correspondence but in most cases a mapping of the <c>CRoot</c>
	/// base class to more than one <c>ISCENEPREPARER</c>s are mapped by the derivatives.
	/// 
	/// The name "Preparer" comes from the fact that we intend to update the scene upon every tick of the 30Hz
	/// <c>CRoot</c> update timer. This is a *preparation* strategy as opposed to a push strategy. Instead of pushing
	/// scene changes out as they occur - in back to back timer ticks - we will use each period to see what has occurred
	/// to the <c>CRoot</c> objects since the last tick and make those changes to the sync'ed <code>ISCENEPREPARER</code>s.
	///
	/// Preparing the renderer like this may be a much smarter approach in the long term as it will reduce the number of 
	/// scene synchronization calls, allow us to reduce the number of Begin/End Transaction calls that can potentially 
	/// bog down the renderer or simply strain the limits of its operating capacity.
	/// </summary>
	public abstract class ANodeMapUpdater : DispatcherObject, INodeMapUpdater
	{
		private readonly ITransactor transactor;
		private readonly IUniqueNamer uniqueNamer;

		/// <summary>
		/// The transactor and namer are fixed here. PushTransaction and PushNonBroadcastTransaction
		/// simply forward to the transactor.
		/// </summary>
		protected ANodeMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer)
		{
			this.transactor = transactor;
			this.uniqueNamer = uniqueNamer;
		}

		public ITransactor Transactor { get { return transactor; } }
		public ITransactionApi PushTransaction()
		{
			return transactor.PushTransaction();
		}
		public ITransactionApi PushNonBroadcastTransaction()
		{
			return transactor.PushNonBroadcastTransaction();
		}

		public IUniqueNamer UniqueNamer { get { return uniqueNamer; } }
		/// <summary>
		/// This is a flag determining whether the map has been filled or not
		/// </summary>
		public bool IsMapping { get; protected set; }

		/// <summary>
		/// Starts all events necessary for the mapping (e.g. like rebooting notifications on "CentricViewpointChanged" etc)
		/// </summary>
		public abstract void StartMapping();

		/// <summary>
		/// Cleans up all mapping (e.g. removes event listeners, clears the map (including mapdata))
		/// </summary>
		public abstract void CeaseMapping();

		// Both common interfaces
		/// <summary>
		/// Destroys the given <code>IRoot</code> object
		/// </summary>
		/// <param name="trans"></param>
		// ReSharper disable once UnusedParameter.Global
		public abstract void Destroy(ITransactionApi trans);
	}
}
