namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
	using ObjectPanarchy.Panarchy;
	using Common.AppFramework.Modes;
	using Common.Base.Types;
	using Common.DataModel.DataModels;
	using Common.Graphics.Material;
	using Common.Interfaces.Contexts;
	using Common.Interfaces.Draw;
	using Common.Interfaces.Asset;
	using Common.Interfaces.Progress;
	using Common.Interfaces.System;
	using Common.DataModel.TransformHierarchy;
	using Drawing.Base;
	using Drawing.Interfaces;
	using Drawing.Low;
	using Drawing.Pass;
	using Handles;
	using ProjectDrawing.Interfaces;
	using System;

	/// <summary>
	/// Orthographic projection manipulator only meant for orthographic projections. Restricts modifications to those which should apply
	/// to projections maintained to be orthographic. One would expect this to behave differently than a general affine transform, however
	/// generally this is a special case of affine transform so a fair amount of behavior carries through anyway.
	///
	/// Only built to be used with the <see cref="TextureCoordinateMappingOrtho"/> mapping.
	/// </summary>
	public class TextureCoordinateMappingOrthoManipulator : TextureCoordinateMappingManipulator
	{
		#region Constructors

		/// <summary>
		/// Generic constructor
		/// </summary>
		/// <param name="context">Context relevant for atomically constructed objects</param>
		/// <param name="manipulatorDrawingToolkit">Tool set relevant for drawing. Allows for easy construction of draw resources.</param>
		/// <param name="transformMath">Helper class for transform math.</param>
		/// <param name="drawingManager">Applicationwide drawing controller</param>
		/// <param name="progressManager">Applicationwide progress tracking</param>
		/// <param name="projectDrawingManager">Projectwide drawing controller</param>
		/// <param name="manipulateMode">The interaction mode for manipulations.</param>
		public TextureCoordinateMappingOrthoManipulator(
			IHierarchicalContext context,
			IManipulatorDrawingToolkit manipulatorDrawingToolkit,
			ITransformMath transformMath,
			IDrawingManager drawingManager,
			IProgressManager progressManager,
			IProjectDrawingManager projectDrawingManager,
			IManipulateMode manipulateMode) :
			base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
		{
			// Kept in this class so OnDraw can reach the outline material and unit plane the
			// toolkit supplies.
			this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
		}

		#endregion Constructors

		#region Overrides

		/// <summary>
		/// A texture coordinate mapping manipulator can edit a given mapping if that mapping is orthographic.
		/// </summary>
		/// <param name="mapping">Texture coord mapping to edit.</param>
		public override bool CanTextureMappingManipulatorEditMapping(TextureCoordinateMapping mapping)
		{
			// Only the ortho mapping qualifies; any other mapping, including null, falls through
			// to false and is left to other manipulators.
			if (mapping is TextureCoordinateMappingOrtho)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles action when the Rot manipulator handle is invoked,
		/// </summary>
		protected override void Rot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
		{
			// Rotation is applied first and PostModify runs after it, so follow-up work sees the
			// already rotated mapping.
			DoTransformRotationManipulation(eventArgs);
			PostModify();

			// Set only after the edit and PostModify have both run.
			Changed = true;
		}

		/// <summary>
		/// Handles action when Scale manipulator handle is invoked.
		/// </summary>
		protected override void Scale_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
		{
			// The scale handle is routed to an edge move rather than a free scale, which keeps the
			// edit within what an ortho mapping allows.
			DoTransformEdgeMove(eventArgs);
			PostModify();

			Changed = true;
		}

		/// <summary>
		/// Handles action when Center Move manipulator handle is invoked.
		/// </summary>
		protected override void CenterMov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
		{
			// The centre handle and the plain move handle both end in the same uniform move.
			DoTransformUniformMove(eventArgs);
			PostModify();

			Changed = true;
		}

		/// <summary>
		/// Handles action when Move manipulator handle is invoked.
		/// </summary>
		protected override void Mov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
		{
			DoTransformUniformMove(eventArgs);
			PostModify();

			Changed = true;
		}

		/// <summary>
		/// Adds a faded outline of the mapping's unit plane in the manipulator pass, then lets the
		/// base class draw its handles.
		/// </summary>
		public override void OnDraw(IDrawingPass drawingPass, IDeviceAdapterBaseContext deviceAdapterContext)
		{
			if (drawingPass.DrawingPassType == DrawingPassTypes.World)
			{
				// The unit plane is drawn through the mapping matrix, so the outline matches the
				// projected area.
				Matrix34 transform = TexCoordMatrix;

				// No pick target, no textures, empty ids and a default draw state, sorted in the
				// manipulator transparency group.
				drawingPass.DrawList.AddDrawable(
					manipulatorDrawingToolkit.FadedOutlineMaterial,
					manipulatorDrawingToolkit.UnitPlane,
					transform,
					(IPickable)null,
					(TextureUsageSet)null,
					false,
					Guid.Empty,
					Guid.Empty,
					new DrawState(),
					DrawableSubListCategories.GetTransparencySubListCategory(Common.Graphics.Direct3DWrapper.TransparencySortingOrder.SystemLast));
			}

			// Runs for every pass type, not only the manipulator pass.
			base.OnDraw(drawingPass, deviceAdapterContext);
		}

		#endregion Overrides

		#region Fields

		private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;

		#endregion Fields
	}
}
