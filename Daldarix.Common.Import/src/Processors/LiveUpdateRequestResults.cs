namespace Daldarix.Common.Import.Processors
{
	using System.Collections.Generic;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Graphics.Geometry;
	using Daldarix.Exchange.Scene;

	/// <summary>
	/// Holds result of RenderingCoordinator["analyze"] data
	/// </summary>
	public class FoundPartNode
	{
		/// <summary>
		/// A list, so one part node can carry several scene node ids. No initializer is given, so
		/// it stays null until assigned; callers should not assume an empty list.
		/// </summary>
		public List<SceneNodeId> SceneNodeIds { get; set; }
		public IPartInstanceDataModel NewPartNode {get; set;}
		/// <summary>
		/// Nothing in this class ties IsNewPart to NewPartNode or NewMesh being set, so check each
		/// value on its own.
		/// </summary>
		public bool IsNewPart { get; set; }
		/// <summary>
		/// Like the other reference members, this has no default and is null until assigned.
		/// </summary>
		public MeshInstanceInfo NewMesh { get; set; }
	}

	/// <summary>
	/// Holds result of RenderingCoordinator["analyze"] data
	/// </summary>
	public class CheckedPartNode
	{
		/// <summary>
		/// Found has an internal setter, so only code in this assembly can mark a node as found;
		/// outside callers can read it but not change it, unlike PartInstance.
		/// </summary>
		public bool Found { get; internal set; }
		/// <summary>
		/// Publicly settable, so it may be replaced after Found has been set.
		/// </summary>
		public IPartInstanceDataModel PartInstance { get; set; }
	}

	/// <summary>
	/// Holds the results of a 'analyze'/'live_update'
	/// </summary>
	public class LiveUpdateRequestResults
	{
		/// <summary>
		/// Filename associetd with incoming data
		/// </summary>
		public string Filename { get; internal set; }
		/// <summary>
		/// Parent model for new objects add during 'analyze'
		/// </summary>
		public IModelInstanceDataModel Model { get; internal set; }
		/// <summary>
		/// All model sets found in scene
		/// </summary>
		public List<IModelSetDataModel> ModeSets { get; internal set; }
		/// <summary>
		/// All scene node ids found in incoming 'analyze' data that also exist in the current Scene
		/// </summary>
		public IDictionary<SceneNodeId, CheckedPartNode> ExistingSceneNodes { get; internal set; }
		/// <summary>
		/// Dup SceneNode ids found in incoming 'analyze' data that exist 
		/// in the current Scene. We warn the user on these.
		/// </summary>
		public IDictionary<SceneNodeId, List<CheckedPartNode>> DupSceneNodes { get; internal set; }
		/// <summary>
		/// For existing Scene objects, a mapping of existing Position to new 
		/// transform, to be used in mo_rebased.
		/// </summary>
		public IDictionary<IPositionableDataModel, Matrix34> ExistingPartsToPositionMappings{get; internal set;}
		/// <summary>
		/// For new part instances, a dictionary mapping each part instance to
		/// the FoundPartNode holding the SceneNodeId's found for it
		/// </summary>
		public IDictionary<IPartInstanceDataModel, FoundPartNode> NewParts { get; internal set; }
		/// <summary>
		/// New scene to use as active key
		/// </summary>
		public ISceneDataModel NewActiveScene { get; internal set; }
		/// <summary>
		/// All animations found in incoming 'analyze' data.
		/// </summary>
		public Dictionary<string, List<IAnimationDataModel>> AnimationSetNameToAnimationsDictionary { get; internal set; }
		/// <summary>
		/// Set of new cameras created during import
		/// </summary>
		public IEnumerable<ICameraDataModel> NewCameras { get; internal set; }
		/// <summary>
		/// Set of new decals created during import
		/// </summary>
		public IEnumerable<IDecalDataModel> NewDecals { get; internal set; }
	}
}
