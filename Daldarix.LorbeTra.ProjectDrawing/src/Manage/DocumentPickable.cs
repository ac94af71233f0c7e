/*
 * Wraps a document data model as a pick target whose equality and hash follow the identity of the
 * wrapped model. Each small subclass at the end fixes the type argument to one model kind.
 */
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.DataModel.DataModels;
	
namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
	public class DocumentPickable<T> : IDocumentPickable, IPickable where T : IBaseDataModel
	{
		public T Data { get; set; }

		public IBaseDataModel DataModel { get { return Data; } }

		public override bool Equals(object obj)
		{
			// The test is against the generic base, so a subclass instance and a plain base
			// instance with the same type argument and the same Data compare equal.
			if (!(obj is DocumentPickable<T>))
				return false;
			// Casting to object forces reference comparison for any T.
			return (object)(obj as DocumentPickable<T>).Data == (object)Data;
		}

		public override int GetHashCode()
		{
			// DataModel returns Data, so Data must be non-null before hashing.
			return DataModel.GetHashCode();
		}
	}

	public class ModelPickable : DocumentPickable<IModelInstanceDataModel>{};
	public class PartPickable : DocumentPickable<IPartInstanceDataModel>{};
	public class InventoryMaterialPickable : DocumentPickable<IInventoryMaterialDataModel>{};
	public class DecalPickable : DocumentPickable<IDecalDataModel>{};
	public class CameraPickable : DocumentPickable<ICameraDataModel>{};
	public class LightPickable : DocumentPickable<ILightDataModel>{};
	public class AnimationKeyframePickable : DocumentPickable<IAnimationKeyframeDataModel>{};
	public class PhysicsPathPointPickable : DocumentPickable<IPhysicsPointDataModel> { };
	public class BackgroundPickable : DocumentPickable<IBackgroundDataModel> { };
}
