/*
 * Restricts the scale manipulator to detached decals, reprojects qualifying decals after a scale
 * edit, and draws a small marker for each edited decal's projection type. Its base class is given
 * only the context, transform math and mode, so this class keeps the drawing toolkit and progress
 * manager in its own fields. PostModify follows the base step and runs multi-part projection for
 * each orthographic detached decal that has both multi-part projection and automatic reprojection
 * enabled. OnDraw works only in the normal pass and draws one shape for every detached decal in
 * the editing data, however many are selected.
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

    /// <summary>
    /// This class is the manipulator for manipulating decals
    /// </summary>
    public class DecalScaleManipulator : ScaleManipulator
    {
        /// <summary>
        /// The renderable toolkit
        /// </summary>
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;

        /// <summary>
        /// Creates the progress job wrapped around each multi-part reprojection in PostModify.
        /// </summary>
        private readonly IProgressManager progressManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecalScaleManipulator" /> class.
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="manipulatorDrawingToolkit">The shared manipulator rendering toolkit</param>
        /// <param name="transformMath">The transform math</param>
        /// <param name="progressManager">The progress manager</param>
        /// <param name="manipulateMode">The manipulate mode</param>
        public DecalScaleManipulator(
            IHierarchicalContext context,
            IManipulatorDrawingToolkit manipulatorDrawingToolkit,
            ITransformMath transformMath,
            IProgressManager progressManager,
            IManipulateMode manipulateMode)
            : base(context, transformMath, manipulateMode)
        {
            // Both fields are stored without checks, so a null value surfaces only when OnDraw or
            // PostModify reaches it.
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            this.progressManager = progressManager;
        }

        /// <summary>
        /// Can the manipulator edit the given object.
        /// </summary>
        /// <param name="dataModel"> The data Model</param>
        /// <returns> Whether this manipulator can manipulate the given object</returns>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            // The as-cast yields null for non-decals, which ends the test before the base check
            // runs.
            var decalData = dataModel as IDecalDataModel;
            if (decalData != null && decalData.DetachedDecal && base.CanManipulatorEdit(dataModel))
            {
                return true;
            }

            // Anything else, including detached decals the base scale manipulator rejects, returns
            // false.
            return false;
        }

        /// <summary>
        /// Functions to run after modifying a detached decal
        /// </summary>
        protected override void PostModify()
        {
            // The base post-modify step runs first, so reprojection sees the decal after the base
            // class has finished with it.
            base.PostModify();

            // Non-decal items become null through the as-cast and are skipped by the null test
            // below.
            foreach (var decalData in EdittingData.Select(data => data as IDecalDataModel))
            {
                // All five conditions must hold; for example, a detached spherical decal is never
                // reprojected here, whatever its projection flags.
                if (decalData != null && 
                    decalData.DetachedDecal && 
                    decalData.EnableMultiplePartProjection && 
                    decalData.EnableAutomaticReprojection &&
                    decalData.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                {
                    // Each qualifying decal gets its own progress job, disposed when its
                    // projection returns or throws.
                    using (var progressState = progressManager.CreateJob("Multi-part decal Projection"))
                    {
                        // The helpers are fetched from the current view context for every
                        // qualifying decal.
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
        /// <param name="deviceAdapterContext"> The Device Adapter
        /// </param>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            // Base drawing is added before the pass check, so it is not limited to the normal
            // pass.
            base.OnDraw(pass, deviceAdapterContext);

            if (pass.DrawingPassType != DrawingPassTypes.Normal)
            {
                return;
            }

            // Unlike the move-and-rotate manipulator, every detached decal among the edited items
            // is drawn, and the base CanManipulatorEdit check is not applied here.
            foreach (var decalDataModel in from data in EdittingData
                  let decalData = data as IDecalDataModel 
                  where decalData != null && decalData.DetachedDecal 
                  select decalData)
                  {
                        // Each shape is placed through the decal's mesh world matrix, so it
                        // follows the decal's position, rotation and scale.
                        var world = decalDataModel.GetMeshWorldMatrix();

                      // Mapping values not listed below draw nothing for that decal.
                      switch (decalDataModel.DecalCoordinateMapping)
                      {
                          case TextureCoordinateGenerationEnum.Ortho:
                              // The orthographic plane is the only shape here drawn at full world
                              // size rather than shrunk.
                              pass.DrawList.AddDrawable(
                                  manipulatorDrawingToolkit.FadedOutlineMaterial,
                                  manipulatorDrawingToolkit.UnitPlane,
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
                              // Spherical decals get a faded sphere shrunk to 0.2, rather than the
                              // enlarged sphere and axis rings drawn by the move-and-rotate
                              // manipulator.
                              pass.DrawList.AddDrawable(
                                  manipulatorDrawingToolkit.FadedOutlineMaterial,
                                  manipulatorDrawingToolkit.UnitSphere,
                                  Matrix34.Scale(0.2f) * world,
                                  null,
                                  null,
                                  false,
                                  Guid.Empty,
                                  Guid.Empty,
                                  new DrawState { VisibilityMode = Visibility.All },
                                  DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                              break;
                          case TextureCoordinateGenerationEnum.Cylindrical:
                              // The cylinder is 0.2 wide and exactly the projection height tall,
                              // with the half-unit downward translation and no 0.001 padding; for
                              // a height of 2 the scale is (0.2, 2, 0.2).
                              pass.DrawList.AddDrawable(
                                  manipulatorDrawingToolkit.FadedOutlineMaterial,
                                  manipulatorDrawingToolkit.UnitCylinder,
                                  Matrix34.Translation(0, -0.5f, 0) * Matrix34.Scale(new Float3(0.2f, decalDataModel.ProjectionMappingHeight, 0.2f)) * world,
                                  null,
                                  null,
                                  false,
                                  Guid.Empty,
                                  Guid.Empty,
                                  new DrawState { VisibilityMode = Visibility.All },
                                  DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Normal));
                              break;
                          case TextureCoordinateGenerationEnum.Boxmap:
                              // Box mapping shows a faded unit box at 0.2 of the decal's world
                              // size, drawn with Visibility.All.
                              pass.DrawList.AddDrawable(
                                  manipulatorDrawingToolkit.FadedOutlineMaterial,
                                  manipulatorDrawingToolkit.UnitBox,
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
                              // Multi-part projection shows a faded unit circle at 0.2 scale, with
                              // a default draw state.
                              pass.DrawList.AddDrawable(
                                  manipulatorDrawingToolkit.FadedOutlineMaterial,
                                  manipulatorDrawingToolkit.UnitCircle,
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
}
