using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.AppFramework.Modes;
using System;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// A manipulator that can manipulator a "TextureCoordinateMappingBox".
    /// </summary>
    public class TextureCoordinateMappingBoxManipulator : TextureCoordinateMappingManipulator
    {
        #region "Data Members"

        /// <summary>
        /// The manipulator drawing toolkit.
        /// </summary>
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
        #endregion

        #region "Constructors"

        ///<summary>
        ///Constructor
        ///</summary>
        ///<param name="context">The Hierarchical Context</param>
        ///<param name="manipulatorDrawingToolkit">The Manipulator Drawing Resources</param>
        ///<param name="transformMath">Transformation Math</param>
        ///<param name="drawingManager">Drawing Manager</param>
        ///<param name="progressManager">Progress Manager</param>
        ///<param name="projectDrawingManager">Project Drawing Manager</param>
        ///<param name="manipulateMode">ManipulateMode object</param>
        public TextureCoordinateMappingBoxManipulator(IHierarchicalContext context, IManipulatorDrawingToolkit manipulatorDrawingToolkit, ITransformMath transformMath, IDrawingManager drawingManager, IProgressManager progressManager, IProjectDrawingManager projectDrawingManager, IManipulateMode manipulateMode)
            : base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
        {
            // Kept here as well as passed to the base, because OnDraw needs the outline materials
            // and unit box meshes.
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
        }
        #endregion

        #region "Methods"

        ///<summary>
        ///Determines if the ObjectManipulator can edit the mapping
        ///</summary>
        ///<param name="mapping">The Mapping</param>
        ///<returns>True if mapping is accepted, false otherwise</returns>
        public override bool CanTextureMappingManipulatorEditMapping(TextureCoordinateMapping mapping)
        {
            // Only box mappings are accepted; any other TextureCoordinateMapping subtype, and
            // null, give false.
            if (mapping is TextureCoordinateMappingBox)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handler for positional changes to the rotational handle.
        /// </summary>
        /// <param name="sender">object sender.</param>
        /// <param name="eventArgs">TransformManipulatorHandleChangedEventArgs object.</param>
        protected override void Rot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Every handle handler applies its transform first, then calls PostModify, then sets
            // Changed, so the follow-up work sees the already modified mapping.
            DoTransformRotationManipulation(eventArgs);
            PostModify();
            Changed = true;
        }



        ///<summary>
        ///Handler for positional changes to the edge scale hardle
        ///</summary>
        ///<param name="sender">The Sender</param>
        ///<param name="eventArgs">The Event Data</param>
        protected override void Scale_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Edge handles resize the box by moving a single face rather than scaling it uniformly
            // about its center.
            DoTransformEdgeMove(eventArgs); 
            PostModify();
            Changed = true;
        }

        /// <summary>
        /// Handler for manipulator changes to the center movement handle.
        /// </summary>
        /// <param name="sender">object sender.</param>
        /// <param name="eventArgs">TransformManipulatorHandleChangedEventArgs object.</param>
        protected override void CenterMov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Dragging the center handle moves the whole box uniformly, the same as the plain
            // movement handle.
            DoTransformUniformMove(eventArgs);
            PostModify();
            Changed = true;
        }

        /// <summary>
        /// Handler for positional changes to the movement handle.
        /// </summary>
        /// <param name="sender">object sender.</param>
        /// <param name="eventArgs">TransformManipulatorHandleChangedEventArgs object.</param>
        protected override void Mov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Uses the same uniform move as the center handle, so both handles move the box
            // identically.
            DoTransformUniformMove(eventArgs);
            PostModify();
            Changed = true;
        }
        #region "Drawing"

        /// <summary>
        /// Render the manipulator
        /// </summary>
        /// <param name="pass">Mapping Pass</param>
        /// <param name="deviceAdapterContext">Device Adapter Context</param>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            // The outline is added only in the default pass, so other passes draw just what the
            // base class draws.
            if (pass.DrawingPassType == DrawingPassTypes.World)
            {
                // TexCoordMatrix maps the unit box onto the current mapping box, including any
                // skew, so the unit meshes need no rebuild after an edit.
                Matrix34 skewedPanelTransform = TexCoordMatrix;
                // The solid outline and the faded box both go into the last transparency sublist,
                // which sorts them after the other transparent drawables.
                pass.DrawList.AddDrawable(manipulatorDrawingToolkit.OutlineMaterial, manipulatorDrawingToolkit.UnitLineBox, skewedPanelTransform, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(Daldarix.Common.Graphics.Direct3DWrapper.TransparencySortingOrder.Last));
                pass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.UnitBox, skewedPanelTransform, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(Daldarix.Common.Graphics.Direct3DWrapper.TransparencySortingOrder.Last));
            }
            // The base class still draws after the outline is queued, whatever the pass type.
            base.OnDraw(pass, deviceAdapterContext);
        }
        #endregion

        #endregion
    }
}
