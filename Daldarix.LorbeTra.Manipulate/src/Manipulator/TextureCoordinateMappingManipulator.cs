/*
 * Base for manipulators that edit a part's procedural texture-coordinate mapping on the diffuse
 * surface channel. Each subclass names the kind of mapping it handles through
 * CanTextureMappingManipulatorEditMapping. OnActivate or AddSelectionsToEdits records the selected
 * part instance and its inventory part. TexCoordMatrix then reads and writes the mapping's
 * world-space matrix through ITextureCoordinateMappingTransformHelpers taken from the current view
 * context. The handle methods apply each incremental change both to the manipulator's own
 * Transform and to TexCoordMatrix inside one composite command.
 */
namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
	using Daldarix.Common.AppFramework.Modes;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Draw;
	using Daldarix.Common.Interfaces.Drawing;
	using Daldarix.Common.Interfaces.Forms;
	using Daldarix.Common.Interfaces.Input;
	using Daldarix.Common.Interfaces.Progress;

	using Daldarix.ObjectPanarchy.Panarchy;
	using Daldarix.LorbeTra.Drawing.Interfaces;
	using Daldarix.LorbeTra.Manipulate.Interfaces;
	using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
	using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

	public abstract class TextureCoordinateMappingManipulator : CombinedManipulator
	{
		// Editing Data
		private IInventoryPartDataModel editingPartDataModel = null;
		/// <summary>
		/// Set together with editingPartDataModel by OnActivate and AddSelectionsToEdits and
		/// cleared by OnDeactivate; TexCoordMatrix and EditingMapping read both.
		/// </summary>
		private IPartInstanceDataModel EditingPart = null;
		protected bool PlanarAvailable;
		protected bool PosXAvailable;
		protected bool NegXAvailable;
		protected bool PosYAvailable;
		protected bool NegYAvailable;
		protected bool PosZAvailable;
		protected bool NegZAvailable;
		protected bool XRotAvailable = false;
		protected bool YRotAvailable = false;
		protected bool ZRotAvailable = false;

		public abstract bool CanTextureMappingManipulatorEditMapping(TextureCoordinateMapping mapping);
		protected TextureCoordinateMappingProcedural EditingMapping
		{
			get
			{
				// Null when any link from the inventory part to its mapping set is missing. The as
				// cast also gives null when the diffuse channel holds a mapping that is not
				// procedural.
				if (editingPartDataModel == null || editingPartDataModel.MeshSettings == null || editingPartDataModel.MeshSettings.TextureCoordinateMappingSet == null)
				{
					return null;
				}
				int index = editingPartDataModel.MeshSettings.TextureCoordinateMappingSet.GetChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);
				return editingPartDataModel.MeshSettings.TextureCoordinateMappingSet.GetChannel(index) as TextureCoordinateMappingProcedural;
			}
		}
		public Matrix34 TexCoordMatrix
		{
			get
			{
				var tcmth = CurrentViewContext.Get<ITextureCoordinateMappingTransformHelpers>();
				return tcmth.GetWorldSpaceTextureMappingProceduralMatrix(EditingPart, editingPartDataModel, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);
			}
			set
			{
				// A value equal to the current texture matrix is skipped.
				if (TexCoordMatrix.Equals(value))
				{
					return;
				}
				var tcmth = CurrentViewContext.Get<ITextureCoordinateMappingTransformHelpers>();
				tcmth.SetWorldSpaceTextureMappingProceduralMatrix(value, EditingPart, editingPartDataModel, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);
			}
		}

		protected TextureCoordinateMappingManipulator(IHierarchicalContext context, IManipulatorDrawingToolkit manipulatorDrawingToolkit, ITransformMath transformMath, IDrawingManager drawingManager,
			IProgressManager progressManager, IProjectDrawingManager projectDrawingManager, IManipulateMode manipulateMode) : base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
		{
		}

		public override void OnActivate()
		{
			//section 8.3.1.6
			IBaseDataModel dataModel = null;
			// Takes the first selected model this manipulator can edit; when there is none, it
			// returns before base.OnActivate runs.
			foreach(var dm in CurrentAnimationSelection)
			{
				if(CanManipulatorEdit(dm))
				{
					dataModel = dm;
					break;
				}
			}
			if (ReferenceEquals(dataModel, null) == true)
				return;
			IPartInstanceDataModel pidm = FindPartNode(dataModel);
			if (pidm != null && CanManipulatorEdit(pidm))
			{
				EditingPart = pidm;
				editingPartDataModel = pidm.InventoryPart;
			}
			base.OnActivate();
		}
		public override void OnDeactivate()
		{
			EditingPart = null;
			editingPartDataModel = null;
			base.OnDeactivate();
		}

		protected override Matrix34 DetermineInitialMatrix()
		{
			if (CurrentViewContext == null)
			{
				return Matrix34.Identity;
			}

			// A valid selection starts the manipulator at the mapping's current world-space
			// matrix; anything else, including no view context, starts at identity.
			if (SelectionIsValid(out _))
			{
				return TexCoordMatrix;
			}
			return Matrix34.Identity;
		}

		/// <summary>
		/// The selection is valid when it holds at most one part instance and at most one material,
		/// and the part instance has a material that is either the selected one or, with no material
		/// selected, any material.
		///     
		/// section 8.3.1.8.7.3.1
		/// </summary>
		protected bool SelectionIsValid(out IBaseDataModel outSelection)
		{
			outSelection = null;
			IInventoryMaterialDataModel im = null;
			IPartInstanceDataModel pim = null;

			// Models that are neither materials nor part instances are skipped. A second material
			// or a second part returns false at once, so two selected parts never validate.
			foreach (var node in CurrentAnimationSelection)
			{
				if (node is IInventoryMaterialDataModel)
				{
					if (im != null)
					{
						return false;
					}
					im = node as IInventoryMaterialDataModel;
				}
				else if (node is IPartInstanceDataModel)
				{
					if (pim != null)
					{
						return false;
					}
					pim = (IPartInstanceDataModel)node;
				}
			}

			if (pim != null && pim.Material == im)
			{
				outSelection = pim;
			}
			else if (pim != null && pim.Material != null && im == null)
			{
				outSelection = pim;
			}
			return outSelection != null;
		}

		protected override void AddSelectionsToEdits()
		{
			IBaseDataModel dataModel;
			if (!SelectionIsValid(out dataModel))
			{
				return;
			}
			// Unlike OnActivate, this path also registers the inventory part through
			// AddEditingData.
			IPartInstanceDataModel pidm = FindPartNode(dataModel);
			if(pidm != null && CanManipulatorEdit(pidm))
			{
				EditingPart = pidm; 
				editingPartDataModel = pidm.InventoryPart;

				AddEditingData(editingPartDataModel);
			}
		}

		protected IPartInstanceDataModel FindPartNode(IBaseDataModel dataModel)
		{
			return dataModel as IPartInstanceDataModel;
		}

		public override bool CanManipulatorEdit(IBaseDataModel dataModel)
		{
			// Checks run in order: a part instance with an inventory part, mesh settings with a
			// mapping set, a diffuse channel index other than -1, a non-null mapping in that
			// channel, and a material on the part. Only then does the subclass decide by mapping
			// kind.
			IPartInstanceDataModel pidm = FindPartNode(dataModel);
			if (pidm == null || pidm.InventoryPart == null)
			{
				return false;
			}
		
			if(pidm.InventoryPart.MeshSettings == null || pidm.InventoryPart.MeshSettings.TextureCoordinateMappingSet == null)
			{
				return false;
			}

			int index = pidm.InventoryPart.MeshSettings.TextureCoordinateMappingSet.GetChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);
			if(index == -1)
			{
				return false;
			}
			TextureCoordinateMapping tcoord = pidm.InventoryPart.MeshSettings.TextureCoordinateMappingSet.GetChannel(index);
			if (tcoord == null)
			{
				return false;
			}

			if(pidm.Material == null)//section 8.3.1.4.1
			{
				return false;
			}
			return CanTextureMappingManipulatorEditMapping(tcoord);
		}

		/// <summary>
		/// Empty override: this manipulator picks no handle automatically.
		/// </summary>
		public override void AutoPickHandle(IDrawControl drawControl) { }

		// These methods appear to be agnostic and therefore could be pullup, but there doesn't
		// seem to be a useful base class for these two classes.
		#region transform
		protected static Matrix34 Apply(Matrix34 current, Matrix34 delta)
		{
			// Wraps delta between translations by -D and +D of current so that it acts about
			// current's own origin point rather than the world origin. With current.D = (5,0,0), a
			// rotation delta turns around (5,0,0).
			var t = current.D;
			var preDeltaTranslation = Matrix34.Translation(t);
			var postDeltaTranslation = Matrix34.Translation(-t);
			var applicableDelta = postDeltaTranslation * delta * preDeltaTranslation;
			return current * applicableDelta;
		}

		protected void DoTransformRotationManipulation(ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
		{
			using (CurrentUiChanger.BeginCompositeCommand())
			{

				// The same incremental change goes to the manipulator's Transform and to
				// TexCoordMatrix, each about its own origin, inside one composite command.
				var desired = Apply(Transform, e.IncrementalChange);

				SetPosition(desired);
				TexCoordMatrix = Apply(TexCoordMatrix, e.IncrementalChange);
			}
		}

		protected void DoTransformUniformMove(ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
		{
			using (CurrentUiChanger.BeginCompositeCommand())
			{
				// Only the translation part of the incremental change is used; its rotation and
				// scale parts are ignored for both matrices.
				var delta = Transform.D + e.IncrementalChange.D;
				var desired = Transform;
				desired.D = delta;
				SetPosition(desired);
				delta = TexCoordMatrix.D + e.IncrementalChange.D;
				desired = TexCoordMatrix;
				desired.D = delta;
				TexCoordMatrix = desired;
			}
		}

		protected void DoTransformEdgeMove(ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
		{
			using (CurrentUiChanger.BeginCompositeCommand())
			{

				Float3 position, scale, shear;
				// Transform is first rescaled by the reciprocal of its decomposed scale, so scale
				// (2,4,1) gives factors (0.5,0.25,1). The incremental change's scale is then
				// applied to it and to TexCoordMatrix.
				Matrix34.Decompose(Transform, out position, out scale, out shear);

				var newtransormation = Matrix34.ScaleFromBasis(Transform, 1f / (scale), Transform);

				SetPosition(newtransormation);

				Matrix34.Decompose(e.IncrementalChange, out position, out scale, out shear);
				Transform = Matrix34.ScaleFromBasis(Transform, scale, Transform);
				TexCoordMatrix = Matrix34.ScaleFromBasis(TexCoordMatrix, scale, TexCoordMatrix);
			}
		}

		/// <summary>
		/// Empty override: these manipulators do not recenter on a mouse point.
		/// </summary>
		protected override void RecenterOnMousePoint(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs) { }

		#endregion
	}
}
