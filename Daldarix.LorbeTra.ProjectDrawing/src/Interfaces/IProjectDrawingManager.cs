/*
 * Declares the document drawing service. It sets up a bridge context for a draw control, builds
 * strategies inside that context, renders thumbnails of a data model into a BitmapImage of a
 * requested Size, and answers pick queries at screen coordinates. Every pick member takes the
 * currents, asset accessor, draw control and a progress state. Single-point picks return one
 * pickable, a face index, a position, a normal or a PickData. Rectangle picks take two corner
 * points and return collections. PickPosition and PickNormal report through an out flag whether
 * anything was hit.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Graphics.Framework;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IProjectDrawingManager
    {
        IDocumentDrawingBridgeContext InitializeDocumentDrawingContextForDrawControl(IDrawControl drawControl);
        /// <summary>
        /// The generic constraint lets the caller choose which IDrawingStrategy type is built for
        /// the given draw control.
        /// </summary>
        T ConstructStrategyInBridgeContext<T>(IDrawControl drawControl) where T : IDrawingStrategy;

        /// <summary>
        /// All three thumbnail methods share one parameter list, so a caller can switch between
        /// them without changing its arguments.
        /// </summary>
        BitmapImage DrawCameraThumbnail(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, ISimpleCurrents simpleCurrents, IProgressState progressState);
        BitmapImage DrawNodeThumbnail(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, ISimpleCurrents simpleCurrents, IProgressState progressState);
        BitmapImage DrawNodeThumbnailWithoutMaterials(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, ISimpleCurrents simpleCurrents, IProgressState progressState);

        IPickable PickNode(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, 
            Point mousePosition, PickTarget pickTarget, bool allowClosestPicked, DrawingSettings drawingSettings, IProgressState progressState);
        /// <summary>
        /// Takes the same inputs as the overload above, plus a list of data models to leave out of
        /// the pick.
        /// </summary>
        IPickable PickNode(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, 
            Point mousePosition, PickTarget pickTarget, bool allowClosestPicked, DrawingSettings drawingSettings,
            List<IBaseDataModel> ignoreNodes, IProgressState progressState);
        /// <summary>
        /// Returns an int rather than a pickable, and the pick is scoped to the given part
        /// instance.
        /// </summary>
        int PickFace(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, 
            PickTarget pickTarget, IPartInstanceDataModel part, bool allowClosestPicked, DrawingSettings drawingSettings, 
            List<IBaseDataModel> ignoreNodes, IProgressState progressState);
        /// <summary>
        /// mouseMin and mouseMax are the two corners of the screen region to pick in.
        /// </summary>
        ICollection<IPickable> PickNodes(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, DrawingSettings drawingSettings, IProgressState progressState);
        /// <summary>
        /// Has the same parameter list as PickNodes and the same return type.
        /// </summary>
        ICollection<IPickable> PickNodesWithDepthPeeling(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, DrawingSettings drawingSettings, IProgressState progressState);
        ICollection<int> PickFaces(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, IPartInstanceDataModel part, DrawingSettings drawingSettings, IProgressState progressState);
        /// <summary>
        /// Takes the same two points as PickFaces, so the region is still given by a min and a max
        /// corner.
        /// </summary>
        ICollection<int> PickFacesCircle(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, IPartInstanceDataModel part, DrawingSettings drawingSettings, IProgressState progressState);
        Float3 PickPosition(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, List<IBaseDataModel> ignoreNodes, IProgressState progressState, out bool hitSomething);
        /// <summary>
        /// Same as the overload above, with an extra forceHideEnvironment flag that matches the
        /// strategy property of that name.
        /// </summary>
        Float3 PickPosition(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, List<IBaseDataModel> ignoreNodes, IProgressState progressState, bool forceHideEnvironment, out bool hitSomething);
        Float3 PickNormal(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, List<IBaseDataModel> ignoreNodes, IProgressState progressState, out bool hitSomething);
        /// <summary>
        /// Unlike the other picks, this one takes no pick target, settings or ignore list, only the
        /// screen point.
        /// </summary>
        PickData Pick(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, IProgressState progressState);
    }
}
