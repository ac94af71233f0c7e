using System.Windows.Interop;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using Base;
    using Common.DataModel.DataModels;
    using Common.Interfaces.Drawing;
    using Common.Interfaces.Draw;
    using Common.Interfaces.Progress;
    using Common.Interfaces.Asset;
    using Exchange.Imaging.Types;
    using Drawing.Base;
    using PassConstruction;
    using System;
    using System.Windows;
    using System.IO;
    using System.Reflection;
    using System.Collections.Generic;
    using Common.Base.Types;
    using Drawing.Low;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// This interface defines the access to the complete drawing subsystem.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IDrawingManager
    {
        /// <summary>
        /// This property defines or gets whether or not the drawing system is forced to be disabled.
        /// </summary>
        bool ForceDisableDrawingSystem
        { get; set; }

        #region Draw Methods
        /// <summary>
        /// This tells the drawing system to use the last draw of the viewport for the associated draw control
        /// </summary>
        /// <param name="drawControl">The drawcontrol for which we are trying to represent the viewport</param>
        /// <returns>If it was able to represent the given drawcontrol or not.</returns>
        bool RePresentDrawControl(IDrawControl drawControl);

        /// <summary>
        /// This method draws a frame, in the context of the indicated draw control structures.
        /// </summary>
        /// <param name="frame">The context for the drawing, such as viewport size, strategy object, and drawcontrol</param>
        /// <param name="progressState">The progress state that can be used to update the progress manager.</param>
        /// <returns>True if the drawing was completed without any exceptions or other such errors, false otherwise.</returns>
        bool DrawFrame(BaseFrameContext frame, IProgressState progressState);

        /// <summary>
        /// This method draws a frame, in the context of the indicated draw control structures.
        /// </summary>
        /// <param name="frame">The context for the drawing, such as viewport size, strategy object, and drawcontrol</param>
        /// <param name="progressState">The progress state that can be used to update the progress manager.</param>
        /// <param name="doPresent">Whether or not to Present the frame.</param>
        /// <returns>True if the drawing was completed without any exceptions or other such errors, false otherwise.</returns>
        bool DrawFrame(BaseFrameContext frame, IProgressState progressState, bool doPresent);

        /// <summary>
        /// Deal with a frame where the geometry is baked.
        /// </summary>
        /// <param name="frame">The viewport frame to use to drive the baking process.</param>
        /// <param name="partGuid">The parts node guid</param>
        /// <param name="partMesh">The mesh associated w/ the node</param>
        /// <param name="progressState">Progress reporting</param>
        /// <returns>True if no error.</returns>
        bool DoPrepareGeometryForBaking(BaseFrameContext frame, Guid partGuid, IMeshWrapper partMesh, IProgressState progressState);

        /// <summary>
        /// This method executes a pass to generate the baking information to support later rendering
        /// </summary>
        /// <param name="fram">The frame</param>
        /// <param name="partGuid">The part node to bake.</param>
        /// <param name="transform">The transform from effective space to meshcache space</param>
        /// <param name="resultGuid">The baked uv cache to build</param>
        /// <param name="res">The resolution.</param>
        /// <param name="bakeType">The type of baked uv cache to build</param>
        /// <param name="progressState">The progress state object to update.</param>
        /// <returns>True if no error</returns>
        bool DoGeometryBaking(BaseFrameContext fram, Guid partGuid, Matrix34 transform, Guid resultGuid, Int2 res, GeometryBakingPassGenerator.BakingTypeEnum bakeType, IProgressState progressState);

        /// <summary>
        /// This method executes a pass to generate the baking information to support later rendering
        /// </summary>
        /// <param name="frame">The pass context to use</param>
        /// <param name="transform">The transform from effective space to meshcache space</param>
        /// <param name="bakeType">The type of baked uv cache to build</param>
        /// <param name="progressState">The progress state object to update.</param>
        /// <returns>True if no error</returns>
        bool DoGeometryBakingVertex(BaseFrameContext frame, IMesh partMesh, Matrix34 transform, GeometryBakingPassGenerator.BakingTypeEnum bakeType, IProgressState progressState);

        /// <summary>
        /// This method presents a frame on the syswap.  ias a separate call that is not done automatically as part of the drawframe.
        /// </summary>
        /// <param name="drawControl">The drawcontrol to target</param>
        void PresentFrame(IDrawControl drawControl);

        /// <summary>
        /// This method calls flush on all known D3D devices.
        /// </summary>
        void FlushAllDevices();
        #endregion

        #region Picking Methods
        /// <summary>
        /// This method picks the object based upon the given settings
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="pickTarget">The pick target</param>
        /// <param name="pixelPosition">The pixel position to pick at.</param>
        /// <param name="ignoreNodes">Entities to ignore picking.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>The pickable object that was picked, or null if nothing was found.</returns>
        IPickable PickObject(BaseFrameContext frame, PickTarget pickTarget, Point pixelPosition, List<IPickable> ignoreNodes, IProgressState progressState);

        /// <summary>
        /// This method picks the object based upon the given settings
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="pickTarget">The pick target</param>
        /// <param name="pixelPosition">The pixel position to pick at.</param>
        /// <param name="ignoreNodes">Entities to ignore picking.</param>
        /// <param name="allowClosestPicked">Whether or not ot allow the closest picked index.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>The pickable object that was picked, or null if nothing was found.</returns>
        IPickable PickObject(BaseFrameContext frame, PickTarget pickTarget, Point pixelPosition, List<IPickable> ignoreNodes, bool allowClosestPicked, IProgressState progressState);

        /// <summary>
        /// This method picks multiple objects based upon the given settings
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="pickTarget">The pick target</param>
        /// <param name="pixelPositionMin">The minimum pixel.</param>
        /// <param name="pixelPositionMax">The maximum pixel.</param>
        /// <param name="ignoreNodes">Entities to ignore picking.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>The pickable objects that were picked within the region, or null if nothing was found.</returns>
        ICollection<IPickable> PickObjectRange(BaseFrameContext frame, PickTarget pickTarget, Point pixelPositionMin, Point pixelPositionMax, List<IPickable> ignoreNodes, IProgressState progressState);

        /// <summary>
        /// This method picks multiple objects based upon the given settings
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="pickTarget">The pick target</param>
        /// <param name="pixelPositionMin">The minimum pixel.</param>
        /// <param name="pixelPositionMax">The maximum pixel.</param>
        /// <param name="ignoreNodes">Entities to ignore picking.</param>
        /// <param name="minpixelcount">The minimum pixels of a given item to be considered selectable.  0 for any.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>The pickable objects that were picked within the region, or null if nothing was found.</returns>
        ICollection<IPickable> PickObjectRange(BaseFrameContext frame, PickTarget pickTarget, Point pixelPositionMin, Point pixelPositionMax, List<IPickable> ignoreNodes, int minpixelcount, IProgressState progressState);

        /// <summary>
        /// Pick a range of objects using depth peeling.
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="pickTarget">The pick target</param>
        /// <param name="pixelPositionMin">The minimum pixel.</param>
        /// <param name="pixelPositionMax">The maximum pixel.</param>
        /// <param name="ignoreNodes">Entities to ignore picking.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>A collection of unique entries</returns>
        ICollection<IPickable> PickObjectRangeWithDepthPeeling(BaseFrameContext frame, PickTarget pickTarget, Point pixelPositionMin, Point pixelPositionMax, List<IPickable> ignoreNodes, IProgressState progressState);

        /// <summary>
        /// Pick a range of objects using depth peeling.
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="pickTarget">The pick target</param>
        /// <param name="pixelPositionMin">The minimum pixel.</param>
        /// <param name="pixelPositionMax">The maximum pixel.</param>
        /// <param name="ignoreNodes">Entities to ignore picking.</param>
        /// <param name="minpixelcount">The minimum count of pixels of a certain item in the range to be considered valid.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>A collection of unique entries</returns>
        ICollection<IPickable> PickObjectRangeWithDepthPeeling(BaseFrameContext frame, PickTarget pickTarget, Point pixelPositionMin, Point pixelPositionMax, List<IPickable> ignoreNodes, int minpixelcount, IProgressState progressState);

        /// <summary>
        /// This method picks the depth position in space at a given 2d location
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="ignoreNodes">A list of pickables whose position will not be alowed to be returned.</param>
        /// <param name="pixelPosition">The location in space to pick</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <param name="hitSomething">Did the pick actually pick something and not the background.</param>
        /// <returns>The 3d position of the location in space</returns>
        Float3 PickPosition(BaseFrameContext frame, List<IPickable> ignoreNodes, Point pixelPosition, IProgressState progressState, out bool hitSomething);

        /// <summary>
        /// This method performs BROKEN face picking.
        /// </summary>
        /// <param name="frame">The frame</param>
        /// <param name="pickTarget">The pick mode</param>
        /// <param name="pixelPosition">Pixel</param>
        /// <param name="part">The part known to be visible.</param>
        /// <param name="ignoreNodes">Faces to ignore.</param>
        /// <param name="allowClosestPicked">Do not use this.</param>
        /// <param name="progressState">Progress.</param>
        /// <returns>A Face</returns>
        int PickFace(BaseFrameContext frame, PickTarget pickTarget, Point pixelPosition, IPartInstanceDataModel part, List<IPickable> ignoreNodes,  bool allowClosestPicked, IProgressState progressState);

        /// <summary>
        /// This method performs face picking in a range.
        /// </summary>
        /// <param name="frame">The frame</param>
        /// <param name="pickTarget">The pick mode</param>
        /// <param name="part">The part to face pick</param>
        /// <param name="pixelPositionMin">low point</param>
        /// <param name="pixelPositionMax">High point</param>
        /// <param name="ignoreNodes">Faces to ignore.</param>
        /// <param name="progressState">Progress</param>
        /// <returns>A bunch of faces</returns>
        ICollection<int> PickFaceRange(BaseFrameContext frame, PickTarget pickTarget, IPartInstanceDataModel part, Point pixelPositionMin, Point pixelPositionMax, List<int> ignoreNodes, IProgressState progressState);

        /// <summary>
        /// This method performs face picking in a range.
        /// </summary>
        /// <param name="frame">The frame</param>
        /// <param name="pickTarget">The pick mode</param>
        /// <param name="part">The part to face pick</param>
        /// <param name="pixelPositionMin">low point</param>
        /// <param name="pixelPositionMax">High point</param>
        /// <param name="ignoreNodes">Faces to ignore.</param>
        /// <param name="progressState">Progress</param>
        /// <returns>A bunch of faces</returns>
        ICollection<int> PickFaceCircleRange(BaseFrameContext frame, PickTarget pickTarget, IPartInstanceDataModel part, Point pixelPositionMin, Point pixelPositionMax, List<int> ignoreNodes, IProgressState progressState);

        /// <summary>
        /// This method performs face picking in a range.
        /// </summary>
        /// <param name="frame">The frame</param>
        /// <param name="pickTarget">The pick mode</param>
        /// <param name="part">The part to face pick</param>
        /// <param name="pixelPositionMin">low point</param>
        /// <param name="pixelPositionMax">High point</param>
        /// <param name="ignoreNodes">Faces to ignore.</param>
        /// <param name="minpixelcount">The minimum count of a given pick to get it.</param>
        /// <param name="progressState">Progress</param>
        /// <returns>A bunch of faces</returns>
        ICollection<int> PickFaceRange(BaseFrameContext frame, PickTarget pickTarget, IPartInstanceDataModel part, Point pixelPositionMin, Point pixelPositionMax, List<int> ignoreNodes, int minpixelcount, IProgressState progressState);

        /// <summary>
        /// This method picks the normal of the closes object visible at a given 2d location.
        /// </summary>
        /// <param name="frame">The draw context for the picking.</param>
        /// <param name="ignoreNodes">Items to ignore.</param>
        /// <param name="pixelPosition">The 2d location upon which to pick (x,y)</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <param name="hitSomething">Did the pick actually pick something and not the background.</param>
        /// <returns>The approximate normal at the given 2d spot in 3d space.</returns>
        Float3 PickNormal(BaseFrameContext frame, List<IPickable> ignoreNodes, Point pixelPosition, IProgressState progressState, out bool hitSomething);
        #endregion

        #region Render Target Draw
        /// <summary>
        /// This method draws a frame into a bitmap image of a given viewport size.
        /// </summary>
        /// <param name="frame">The context</param>
        /// <param name="includeAlpha">Whether or not to include the alpha when drawing the frame.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>A bitmap image</returns>
        BitmapImage DrawFrameIntoBitmapImage(BaseFrameContext frame, bool includeAlpha, IProgressState progressState);

        /// <summary>
        /// This method draws a frame into a bitmap image of a given viewport size.  WARNING: May throw an out of memory exception so should
        /// be used carefully / within a try? catch block when drawing of a larger size is planned.  This method will not cause problems
        /// with the viewport.
        /// </summary>
        /// <param name="frame">The context</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>A memorystream that is guarnateed to be at the position of '0', non-resizable (may be writable), which contains the bitmap as a string.</returns>
        MemoryStream DrawFrameIntoMemoryStream(BaseFrameContext frame, IProgressState progressState);

        /// <summary>
        /// This method draws a frame into a bitmap image of a given viewport size.  WARNING: May throw an out of memory exception so should
        /// be used carefully / within a try? catch block when drawing of a larger size is planned.  This method will not cause problems
        /// with the viewport.
        /// </summary>
        /// <param name="frame">The context</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>A memorystream that is guarnateed to be at the position of '0', non-resizable (may be writable), which contains the bitmap (HDR) as a string.</returns>
        MemoryStream DrawFrameIntoHDRMemoryStream(BaseFrameContext frame, IProgressState progressState);

        /// <summary>
        /// This method draws a frame into a bitmap image of a given viewport size.  WARNING: May throw an out of memory exception so should
        /// be used carefully / within a try? catch block when drawing of a larger size is planned.  This method will not cause problems
        /// with the viewport.
        /// </summary>
        /// <param name="frame">The context</param>
        /// <param name="includeAlpha">Whether or not to include the alpha when drawing the frame.</param>
        /// <param name="progressState">The progress state to update.</param>
        /// <returns>An image</returns>
        Image DrawFrameIntoDaldarixImage(BaseFrameContext frame, bool includeAlpha, IProgressState progressState);
        #endregion
    }
}
