namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System;
	using System.Collections.Generic;
	using Daldarix.Common.DataModel.DataModels;

	/// <summary>
	/// Does a reassignment of attributes within a given container.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ISceneContents
	{
		/// <summary>
		/// Adds and existing instance to the given container.
		/// </summary>
		/// <param name="container">to insert into</param>
		/// <param name="instanceName">to insert into it</param>
		void InsertInstance(IBaseDataModel container, string instanceName);

		/// <summary>
		/// Removes an existing instance from an existing container.
		/// </summary>
		/// <param name="container">to retrieve from</param>
		/// <param name="instanceName">to remove from it</param>
		void RemoveInstance(IBaseDataModel container, string instanceName);

		/// <summary>
		/// Adds an existing Decal to an existing container.
		/// </summary>
		/// <param name="container">to retrieve from</param>
		/// <param name="instanceName">to move</param>
		void InsertDecal(IBaseDataModel container, string instanceName);

		/// <summary>
		/// Removes an existing decal from an existing conatiner.
		/// </summary>
		/// <param name="container">to look upon</param>
		/// <param name="instanceName">to move</param>
		void RemoveDecal(IBaseDataModel container, string instanceName);

		/// <summary>
		/// Gets a readonly copy of all the contained instances in a container.
		/// </summary>
		/// <param name="container">the container in question</param>
		/// <returns>the contents of the container.</returns>
		IEnumerable<string> GetInstancesOf(IBaseDataModel container);

		/// <summary>
		/// Gets a readonly copy of all the contained decals in a container.
		/// </summary>
		/// <param name="container">the container in question</param>
		/// <returns>the contents of the container.</returns>
		IEnumerable<string> GetDecalsOf(IBaseDataModel container);

		/// <summary>
		/// Raised when an Instance Insertion operation has occurred.
		/// </summary>
		event EventHandler<InstanceListChangedEventArgs> ObjectInserted;

		/// <summary>
		/// Raised when an Instance Removal operation has occurred.
		/// </summary>
		event EventHandler<InstanceListChangedEventArgs> ObjectDeleted;
	}
}
