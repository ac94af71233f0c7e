/*
 * Restricts the move-and-rotate manipulator to detached decals. It reprojects qualifying decals
 * after an edit and draws a gizmo that outlines the decal's projection volume. CanManipulatorEdit
 * gates both editing and the drawing in OnDraw. PostModify runs after the base class's modify step
 * and walks every edited item, running multi-part projection for orthographic decals that have
 * both multi-part projection and automatic reprojection enabled. OnDraw adds shapes only in the
 * normal drawing pass and only when exactly one item is selected, picking geometry from the shared
 * drawing toolkit by the decal's coordinate mapping.
 */
namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    using System;
    using System.Linq;
    using Daldarix.Common.AppFramework.Modes;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Graphics.Material;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.LorbeTra.Drawing.Base;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.Drawing.Low;
    using Daldarix.LorbeTra.Drawing.Pass;
    using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

    /// <summary>
    /// This class is the manipulator for moving and rotating decals
    /// </summary>
    public class DecalMoveAndRotateManipulator : MoveAndRotateManipulator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DecalMoveAndRotateManipulator" /> class.
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="manipulatorDrawingToolkit">The shared manipulator rendering toolkit</param>
        /// <param name="transformMath">The transform math</param>
        /// <param name="drawingManager">The drawing manager</param>
        /// <param name="projectDrawingManager">The project drawing manager</param>
        /// <param name="progressManager">The progress manager</param>
        /// <param name="manipulateMode">The manipulate mode</param>
        public DecalMoveAndRotateManipulator(
            IHierarchicalContext context,
            IManipulatorDrawingToolkit manipulatorDrawingToolkit,
            ITransformMath transformMath,
            IDrawingManager drawingManager,
            IProjectDrawingManager projectDrawingManager,
            IProgressManager progressManager,
            IManipulateMode manipulateMode)
            : base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
        {
        }

        /// <summary>
        /// Can the manipulator edit the given object.
        /// </summary>
        /// <param name="dataModel"> The data Model</param>
        /// <returns> Whether this manipulator can manipulate the given object</returns>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            // The as-cast yields null for any model that is not a decal, which makes the whole
            // condition false, and the base check runs only after both decal tests pass.
            var decalData = dataModel as IDecalDataModel;
            if (decalData != null && decalData.DetachedDecal && base.CanManipulatorEdit(dataModel))
            {
                return true;
            }

            // Non-decals and decals that are not detached are refused, even when the base
            // manipulator alone would accept them.
            return false;
        }

        /// <summary>
        /// Functions to run after modifying a detached decal
        /// </summary>
        protected override void PostModify()
        {
            // The base post-modify step runs first, so the reprojection below sees the decal as
            // the base class leaves it.
            base.PostModify();

            // Items that are not decals become null through the as-cast and are skipped by the
            // null test below rather than filtered out of the sequence.
            foreach (var decalData in EdittingData.Select(data => data as IDecalDataModel))
            {
                // All five conditions must hold; for example, an orthographic detached decal with
                // multi-part projection on but automatic reprojection off is left unchanged.
                if (decalData != null && 
                    decalData.DetachedDecal && 
                    decalData.EnableMultiplePartProjection && 
                    decalData.EnableAutomaticReprojection &&
                    decalData.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                {
                    // Each qualifying decal gets its own progress job, disposed by the using block
                    // once its projection returns or throws.
                    using (var progressState = ProgressManager.CreateJob("Multi-part decal Projection"))
                    {
                        // The helpers are looked up from the current view context for every
                        // qualifying decal rather than held in a field.
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        decalHelpers.DoMultiplePartDecalProjection(decalData, progressState);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the drawable prop
        /// </summary>
        /// <param name="pass">
        /// pass of drawing
        /// </param>
        /// <param name="deviceAdapterContext">The device adapter</param>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            // Base drawing is added before any of the checks below, so it appears even when no
            // decal gizmo is drawn.
            base.OnDraw(pass, deviceAdapterContext);

            if (pass.DrawingPassType != DrawingPassTypes.Normal)
            {
                return;
            }

            // With no selected item or with several, no decal outline is drawn; Count() enumerates
            // the selection and FirstOrDefault below enumerates it again.
            if (CurrentAnimationSelection.Count() != 1)
            {
                return;
            }

            var decalDataModel = CurrentAnimationSelection.FirstOrDefault();
            // Uses the same detached-decal test as editing, so the gizmo appears only for decals
            // this manipulator could move.
            if (!CanManipulatorEdit(decalDataModel))
            {
                return;
            }

            // CanManipulatorEdit has already accepted the model as a decal, so the direct cast
            // succeeds here.
            var decal = (IDecalDataModel)decalDataModel;
            if (decal == null)
            {
                return;
            }

            // Every shape below is positioned through the decal's mesh world matrix, so the unit
            // shapes take on the decal's position, rotation and scale.
            var world = decal.GetMeshWorldMatrix();
            // This matrix is the unit shape at 1.01 times its size, 1% larger, before the world
            // transform; only the spherical case uses it.
            var projectorAreaTransform = Matrix34.Scale(1.01f) * world;

            // Mapping values not listed below add nothing beyond the base drawing.
            switch (decal.DecalCoordinateMapping)
            {
                case TextureCoordinateGenerationEnum.Ortho:
                    // Orthographic projection is shown as a faded unit plane placed directly by
                    // the world matrix, with no extra scaling.
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.FadedOutlineMaterial,
                        ManipulatorDrawingToolkit.UnitPlane,
                        world,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState(),
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                    break;
                case TextureCoordinateGenerationEnum.Spherical:
                    var drawState = new DrawState();

                    // A faded sphere marks the enlarged projection area, drawn with the draw state
                    // created just above.
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.FadedOutlineMaterial,
                        ManipulatorDrawingToolkit.UnitSphere,
                        projectorAreaTransform,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        drawState,
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));

                    // The axis rings get a further 1.6666666 scale on top of the 1.01 enlargement,
                    // so they end up about 1.6833 times the unit size (1.6666666 × 1.01) before
                    // the world transform.
                    var worldInnerAxis = Matrix34.Scale(1.6666666f) * projectorAreaTransform;

                    // x axis
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.OutlineMaterial,
                        ManipulatorDrawingToolkit.FullArc,
                        worldInnerAxis,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState(),
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));

                    // y axis
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.OutlineMaterial,
                        ManipulatorDrawingToolkit.FullArc,
                        Matrix34.RotationX(BasicMath.PiHalfF) * worldInnerAxis,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState(),
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));

                    // z axis
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.OutlineMaterial,
                        ManipulatorDrawingToolkit.FullArc,
                        Matrix34.RotationZ(BasicMath.PiHalfF) * worldInnerAxis,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState(),
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                    break;
                case TextureCoordinateGenerationEnum.Cylindrical:
                    // The half-unit downward translation and the non-uniform scale are combined
                    // ahead of the world matrix; the 0.501 widths and the extra 0.001 on the
                    // height make the outline slightly larger than a 0.5-wide cylinder of the
                    // projection height, e.g. a height of 2 gives a Y scale of 2.001.
                    var world2 = Matrix34.Translation(0, -0.5f, 0) * Matrix34.Scale(new Float3(0.501f, decal.ProjectionMappingHeight + 0.001f, 0.501f)) * world;

                    // The line cylinder and the faded solid cylinder share the same transform, and
                    // both use Visibility.All in their draw state.
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.OutlineMaterial,
                        ManipulatorDrawingToolkit.UnitLineCylinder,
                        world2,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState { VisibilityMode = Visibility.All },
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.FadedOutlineMaterial,
                        ManipulatorDrawingToolkit.UnitCylinder,
                        world2,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState { VisibilityMode = Visibility.All },
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                    break;
                case TextureCoordinateGenerationEnum.Boxmap:
                    // Box mapping shows a faded unit box shrunk to 0.2 of the decal's world size,
                    // with the same Visibility.All draw state as the cylinder.
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.FadedOutlineMaterial,
                        ManipulatorDrawingToolkit.UnitBox,
                        Matrix34.Scale(0.2f) * world,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState { VisibilityMode = Visibility.All },
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                    break;
                case TextureCoordinateGenerationEnum.ProjectionMultiplePart:
                    // Multi-part projection shows a faded unit circle at the same 0.2 scale, with
                    // a default draw state.
                    pass.DrawList.AddDrawable(
                        ManipulatorDrawingToolkit.FadedOutlineMaterial,
                        ManipulatorDrawingToolkit.UnitCircle,
                        Matrix34.Scale(0.2f) * world,
                        null,
                        null,
                        false,
                        Guid.Empty,
                        Guid.Empty,
                        new DrawState(),
                        DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                    break;
            }
        }
    }
}
