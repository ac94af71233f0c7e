/*
 * Edits sphere texture-coordinate mappings using the shared TextureCoordinateMappingManipulator
 * behavior. Only sphere mappings are accepted. Every handle drag runs a base transform helper,
 * then PostModify, then sets Changed, and the move and center-move handles both translate
 * uniformly. In the world pass, while a mapping is being edited, it draws a faded sphere plus
 * three enlarged arcs in different orientations, all derived from the texture-coordinate matrix.
 */
using System;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using ManipulatorHandleChangedEventArgs = Daldarix.LorbeTra.Manipulate.Manipulator.Handles.ManipulatorHandle.ManipulatorHandleChangedEventArgs;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    public class TextureCoordinateMappingSphereManipulator : TextureCoordinateMappingManipulator
    {
        /// <summary>
        /// Supplies the faded outline material and the sphere and arc meshes drawn in OnDraw.
        /// </summary>
        readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;

        #region constructors
        public TextureCoordinateMappingSphereManipulator(IHierarchicalContext context, IManipulatorDrawingToolkit manipulatorDrawingToolkit, ITransformMath transformMath, IDrawingManager drawingManager, IProgressManager progressManager, IProjectDrawingManager projectDrawingManager, IManipulateMode manipulateMode)
            : base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
        {
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// True only for TextureCoordinateMappingSphere instances and their subclasses. Null or any
        /// other mapping type gives false.
        /// </summary>
        public override bool CanTextureMappingManipulatorEditMapping(TextureCoordinateMapping mapping)
        {
            return mapping as TextureCoordinateMappingSphere != null;
        }

        /// <summary>
        /// As in every handle callback here, the transform is applied first, then PostModify, then
        /// Changed is set.
        /// </summary>
        protected override void Rot_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformRotationManipulation(eventArgs);

            PostModify();

            this.Changed = true;
        }

        /// <summary>
        /// The scale handle is resolved as an edge move.
        /// </summary>
        protected override void Scale_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformEdgeMove(eventArgs);

            PostModify();

            this.Changed = true;
        }

        /// <summary>
        /// The center-move and move handles both apply a uniform move, so dragging either one
        /// translates the mapping the same way.
        /// </summary>
        protected override void CenterMov_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformUniformMove(eventArgs);

            PostModify();

            this.Changed = true;
        }

        protected override void Mov_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformUniformMove(eventArgs);

            PostModify();

            this.Changed = true;
        }

        public override void OnDraw(IDrawingPass drawingPass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            // Draws only in the world pass while a mapping is being edited.
            if (drawingPass.DrawingPassType == DrawingPassTypes.World && this.EditingMapping != null)
            {
                var t = this.TexCoordMatrix;
                // The sphere is drawn with the faded material directly at the mapping matrix.
                drawingPass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.UnitSphere, t, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));

                // The arcs use t combined with a uniform scale of 1.6666666. All three are drawn
                // with the faded material in the SystemLast transparency sub-list.
                var t2 = Matrix34.Scale(1.6666666f) * t;
                drawingPass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.FullArc, t2, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));
                // The second and third arcs add a quarter-turn rotation about X and about Z,
                // respectively, to the first arc's matrix, so the same arc mesh is shown in three
                // orientations.
                drawingPass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.FullArc, Matrix34.RotationX(BasicMath.PiHalfF) * t2, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));
                drawingPass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.FullArc, Matrix34.RotationZ(BasicMath.PiHalfF) * t2, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));
            }

            // Base drawing runs for every pass, after the sphere and arcs.
            base.OnDraw(drawingPass, deviceAdapterContext);
        }

        #endregion
    }
}
