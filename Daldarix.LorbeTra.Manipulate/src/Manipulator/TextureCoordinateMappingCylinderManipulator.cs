/*
 * Edits cylinder texture-coordinate mappings using the shared TextureCoordinateMappingManipulator
 * behavior. Every handle drag runs a base transform helper, then PostModify, then sets Changed. In
 * the world pass, while a mapping is being edited, it draws an outline cylinder and a faded
 * cylinder positioned by the mapping's texture-coordinate matrix.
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
    public class TextureCoordinateMappingCylinderManipulator : TextureCoordinateMappingManipulator
    {
        /// <summary>
        /// Supplies the outline materials and unit cylinder meshes drawn in OnDraw; the same
        /// toolkit is also passed to the base.
        /// </summary>
        readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;

        #region contructors
        public TextureCoordinateMappingCylinderManipulator(IHierarchicalContext context, IManipulatorDrawingToolkit manipulatorDrawingToolkit, ITransformMath transformMath, IDrawingManager drawingManager, IProgressManager progressManager, IProjectDrawingManager projectDrawingManager, IManipulateMode manipulateMode)
            : base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
        {
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// True only for TextureCoordinateMappingCylinder instances and their subclasses. Null or
        /// any other mapping type gives false.
        /// </summary>
        public override bool CanTextureMappingManipulatorEditMapping(TextureCoordinateMapping mapping)
        {
            return mapping as TextureCoordinateMappingCylinder != null;
        }

        /// <summary>
        /// Each handle callback applies its transform first, then PostModify, then marks the
        /// manipulator Changed.
        /// </summary>
        protected override void Rot_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformRotationManipulation(eventArgs);

            PostModify();

            this.Changed = true;
        }

        /// <summary>
        /// The move handle translates the mapping uniformly.
        /// </summary>
        protected override void Mov_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformUniformMove(eventArgs);

            PostModify();

            this.Changed = true;
        }

        /// <summary>
        /// The scale handle goes through DoTransformEdgeMove rather than a scale-specific helper.
        /// </summary>
        protected override void Scale_ManipulatorPositionChanged(object sender, ManipulatorHandleChangedEventArgs eventArgs)
        {
            DoTransformEdgeMove(eventArgs);

            PostModify();

            this.Changed = true;
        }

        public override void OnDraw(IDrawingPass drawingPass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            // Draws only in the world pass and only while a mapping is being edited; in every
            // other case only base.OnDraw runs.
            if (drawingPass.DrawingPassType == DrawingPassTypes.World && this.EditingMapping != null)
            {
                Matrix34 t = this.TexCoordMatrix;
                // Shifts the translation back by half of the B axis before drawing. With B =
                // (0,2,0) and D = (0,0,0), D becomes (0,-1,0).
                t.D -= t.B * 0.5f;

                // The line cylinder uses the solid outline material and the filled unit cylinder
                // uses the faded one. Both are added to the SystemLast transparency sub-list.
                drawingPass.DrawList.AddDrawable(manipulatorDrawingToolkit.OutlineMaterial, manipulatorDrawingToolkit.UnitLineCylinder, t, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));

                drawingPass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.UnitCylinder, t, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemLast));
            }

            // Base drawing runs for every pass, after the cylinder.
            base.OnDraw(drawingPass, deviceAdapterContext);
        }

        #endregion
    }
}
