#region

using System.Reflection;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    //the yellow one here is exposed publically to this interface
    //because the bend manip inherits from the bound box manip, and is
    //not run through the manipulatormanager.  Everything manipulator
    //going forward should be run through the box bound manipulator
    //anyway, so it shouldn't ever have to poke around outside of this interface

    [Obfuscation(Exclude = true)]
    public interface IManipulatorDrawingToolkit
    {
        /// <summary>
        /// Shared meshes and colours for drawing manipulator handles. Some members are typed as the
        /// concrete MeshWrapper and others as IMeshWrapper.
        /// </summary>
        IMeshWrapper MoveArrowCone { get; }
        IMeshWrapper MoveLineArrowCone { get; }
        IMeshWrapper SolidSphere { get; }
        MeshWrapper MoveArrowLine { get; }
        IMeshWrapper SolidBox { get; }
        IMeshWrapper UnitPlaneOutline { get; }
        IMeshWrapper PickBox { get; }
        MeshWrapper LineBox { get; }
        MeshWrapper LineYAxis { get; }
        MeshWrapper FullArc { get; }
        MeshWrapper HalfTorus { get; }
        MeshWrapper FullTorus { get; }
        MeshWrapper UnitPlane { get; }
        MeshWrapper UnitBox { get; }
        MeshWrapper UnitLineBox { get; }
        MeshWrapper UnitCylinder { get; }
        MeshWrapper UnitLineCylinder { get; }
        MeshWrapper UnitCircle { get; }
        MeshWrapper UnitArc { get; }
        MeshWrapper UnitSphere { get; }
        IMeshWrapper ArcTangent { get; }

        ColorMaterial FadedOutlineMaterial { get; }
        ColorMaterial OutlineMaterial { get; }
        /// <summary>
        /// Each axis has a fill colour and an outline colour, so both must be updated together to
        /// change how an axis looks.
        /// </summary>
        Color4F XManipColor { get; }
        Color4F XManipColorOutline { get; }
        Color4F YManipColor { get; }
        Color4F YManipColorOutline { get; }
        Color4F ZManipColor { get; }
        Color4F ZManipColorOutline { get; }
        /// <summary>
        /// The yellow colours sit on this interface so that manipulators which do not go through
        /// the manipulator manager can still reach them.
        /// </summary>
        Color4F YellowManipColor { get; }
        Color4F YellowManipColorOutline { get; }
        Color4F DullRedColor { get; }
        Color4F DullGreenColor { get; }
        Color4F DullBlueColor { get; }
        Color4F DullYellowColor { get; }
        Color4F DullWhiteColor { get; }
        Color4F BrightRedColor { get; }
        Color4F BrightGreenColor { get; }
        Color4F BrightBlueColor { get; }
        Color4F BrightYellowColor { get; }
        Color4F BrightWhiteColor { get; }
        Color4F FadedGrayColor { get; }

        /// <summary>
        /// The same grey circle data is used by DrawGreyCircle, so changing it changes every grey
        /// circle drawn.
        /// </summary>
        ManipulatorHandleDrawingData GreyCircle { get; }

        /// <summary>
        /// Draws the grey circle at a world position within the given pass.
        /// </summary>
        void DrawGreyCircle(IDrawingPass drawingPass, Float3 position);
    }
}
