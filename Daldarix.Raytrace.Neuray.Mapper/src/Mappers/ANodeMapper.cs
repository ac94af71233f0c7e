using System.Windows.Threading;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
	/// <summary>
	/// To enforce threadsafe operations there are protected functions for CRUD of the objects that wrap neuray scene graph objects
	/// All Read and Update operations should be implemented in the overriden derivatives (e.g. PushAttribute etc)
	/// All Create and Delete operations should be protected in the base class, which can issue OnSceneChanged events or not
	/// </summary>
	public abstract class ANodeMapper : DispatcherObject, INodeMapper
	{
		private readonly ITransactor transactor;
		private readonly IUniqueNamer uniqueNamer;

		/// <summary>
		/// The transactor and namer are stored without null checks, and the class never replaces
		/// them afterwards.
		/// </summary>
		protected ANodeMapper(ITransactor transactor, IUniqueNamer uniqueNamer)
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
