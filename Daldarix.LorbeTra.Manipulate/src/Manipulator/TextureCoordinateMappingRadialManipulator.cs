/*
 * Edits radial texture-coordinate mappings using the shared TextureCoordinateMappingManipulator
 * behavior. Only radial mappings are accepted. Every handle drag runs a base transform helper,
 * then PostModify, then sets Changed, and both the scale and center-move handles are handled as
 * edge moves. In the world pass, while a mapping is being edited, it draws an arc and a faded
 * circle placed directly by the texture-coordinate matrix.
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
    public class TextureCoordinateMappingRadialManipulator : TextureCoordinateMappingManipulator
    {
        /// <summary>
        /// Supplies the outline materials and the unit arc and circle meshes drawn in OnDraw.
        /// </summary>
        readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;

        #region constructors
        public TextureCoordinateMappingRadialManipulator(IHierarchicalContext context, IManipulatorDrawingToolkit manipulatorDrawingToolkit, ITransformMath transformMath, IDrawingManager drawingManager, IProgressManager progressManager, IProjectDrawingManager projectDrawingManager, IManipulateMode manipulateMode)
            : base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
        {
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// True only for TextureCoordinateMappingRadial instances and their subclasses. Null or any
        /// other mapping type gives false.
        /// </summary>
        public override bool CanTextureMappingManipulatorEditMapping(TextureCoordinateMapping mapping)
        {
            return mapping as TextureCoordinateMappingRadial != null;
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

        protected override void Mov_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformUniformMove(eventArgs);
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
        /// Like the scale handle, the center-move handle uses DoTransformEdgeMove, not the uniform
        /// move used by the move handle.
        /// </summary>
        protected override void CenterMov_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformEdgeMove(eventArgs);
            this.PostModify();
            this.Changed = true;
        }

        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            // Draws only in the world pass while a mapping is being edited.
            if (pass.DrawingPassType == DrawingPassTypes.World && this.EditingMapping != null)
            {
                // The matrix is used as it is; unlike the cylinder manipulator, no half-axis
                // offset is applied.
                var t = this.TexCoordMatrix;
                // The arc uses the solid outline material and the circle uses the faded one. Both
                // are added to the SystemLast transparency sub-list.
                pass.DrawList.AddDrawable(manipulatorDrawingToolkit.OutlineMaterial, manipulatorDrawingToolkit.UnitArc, t, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));
                pass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.UnitCircle, t, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));
            }
            // Base drawing runs for every pass, after the radial shapes.
            base.OnDraw(pass, deviceAdapterContext);
        }
        #endregion
    }
}
