using System.Linq;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
	/// <summary>
	/// To enforce threadsafe operations there are protected functions for CRUD of the objects that wrap neuray scene graph objects
	/// All Read and Update operations should be implemented in the overriden derivatives (e.g. PushAttribute etc)
	/// All Create and Delete operations should be protected in the base class, which can issue OnSceneChanged events or not
	/// 
	/// This is necessary for implementation of the IMap and IMapData interfaces. When this is a managed DB, it should
	/// support the transaction for thread Push and Pop
	/// </summary>
	public abstract class ANodeMapData : INodeMapData
	{
		private readonly ITransactor transactor;		
		private readonly IUniqueNamer uniqueNamer;

		protected ITransactor Transactor { get { return transactor; } }
		/// <summary>
		/// Every push goes through the transactor shared with this object, so derived classes open
		/// transactions only through it.
		/// </summary>
		protected ITransactionApi PushTransaction()
		{
			return transactor.PushTransaction();
		}
		/// <summary>
		/// This variant pushes a transaction through the transactor's non-broadcast path, as
		/// opposed to PushTransaction.
		/// </summary>
		protected ITransactionApi PushNonBroadcastTransaction()
		{
			return transactor.PushNonBroadcastTransaction();
		}
		protected IUniqueNamer UniqueNamer { get { return uniqueNamer; } }

		/// <summary>
		/// Both dependencies are stored as given, without null checks. A null transactor fails only
		/// when a transaction is pushed.
		/// </summary>
		protected ANodeMapData(ITransactor transactor, IUniqueNamer uniqueNamer)
		{
			this.transactor = transactor;			
			this.uniqueNamer = uniqueNamer;
		}

		/// <summary>
		///  Destroys the sim model from the map object
		/// </summary>
		/// <param name="trans"></param>
		/// <returns></returns>
		public abstract void Destroy(ITransactionApi trans);
	}
}
