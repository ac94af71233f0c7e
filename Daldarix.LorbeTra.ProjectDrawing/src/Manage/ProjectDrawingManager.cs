/*
 * Picking and thumbnail rendering for one document, routed through a bridge context that is kept
 * per draw control. Each pick or thumbnail path gets its bridge context from
 * InitializeDocumentDrawingContextForDrawControl, which finds or creates a child of the control's
 * device context tied to this manager's document. A drawing strategy is then taken from that
 * bridge context and wrapped in a BaseFrameContext. That frame context renders either into the
 * control without displaying, for picking, or into an offscreen target, for thumbnails, and is
 * passed to the drawing manager. ProjectDocumentContextProvider holds the document context a
 * bridge context is bound to, and that link is what allows reuse.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
    /// <summary>
    /// Mutable holder for the document context of one bridge context. Setting a value notifies
    /// listeners through DocumentContextChanged.
    /// </summary>
    public class ProjectDocumentContextProvider : IProjectDocumentContextProvider
    {
        /// <summary>
        /// Null until SetDocumentContext runs; the bridge lookup in ProjectDrawingManager compares
        /// against this value.
        /// </summary>
        private IDocumentBaseContext documentContext;

        public event EventHandler DocumentContextChanged;
        public IDocumentBaseContext DocumentContext => documentContext;

        /// <summary>
        /// The field is assigned before the event is raised, so handlers that read DocumentContext
        /// see the new value. The event fires on every call, even when the same context is set
        /// again or the context is null.
        /// </summary>
        public void SetDocumentContext(IDocumentBaseContext context)
        {
            documentContext = context;
            DocumentContextChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Adapts picking and thumbnail drawing to one document. The three injected services are never
    /// reassigned, so every call works against the same document context.
    /// </summary>
    public class ProjectDrawingManager : IProjectDrawingManager
    {
        private readonly IDeviceManager deviceManager;
        private readonly IDrawingManager drawingManager;
        /// <summary>
        /// Serves as the identity key that decides which bridge context under a device context
        /// belongs to this manager.
        /// </summary>
        private readonly IDocumentBaseContext documentContext;

        public ProjectDrawingManager(IDeviceManager deviceManager, IDocumentBaseContext documentContext, IDrawingManager drawingManager)
        {
            this.deviceManager = deviceManager;
            this.drawingManager = drawingManager;
            this.documentContext = documentContext;
        }

        /// <summary>
        /// Returns null when the device manager yields no device context for the target; the
        /// thumbnail methods pass null as the target. Otherwise it returns the first bridge context
        /// found whose provider holds this exact document context, compared by reference because ==
        /// is applied to interfaces. Only when none matches does it create a new one, so repeated
        /// calls for the same control and document share one bridge context.
        /// </summary>
        public IDocumentDrawingBridgeContext InitializeDocumentDrawingContextForDrawControl(IDrawControl drawControl)
        {
            var ctx = deviceManager.GetDeviceContextForTarget(drawControl);

            if (ctx == null)
            {
                return null;
            }

            var children = ctx.FindAllDescendentsInclusive<IDocumentDrawingBridgeContext>();
            foreach (var child in children)
            {
                if (child.DocumentContextProvider.DocumentContext == documentContext)
                {
                    return child;
                }
            }

            // The cast requires the new child's provider to be the concrete
            // ProjectDocumentContextProvider; any other provider type throws InvalidCastException
            // here. Setting the document context is what lets the lookup above find this child on
            // the next call.
            var docDrawingContext = ctx.CreateChildContext<IDocumentDrawingBridgeContext>();
            var documentContextProvider = (ProjectDocumentContextProvider)docDrawingContext.DocumentContextProvider;
            documentContextProvider.SetDocumentContext(documentContext);

            return docDrawingContext;
        }

        /// <summary>
        /// Resolves a strategy of type T from the control's bridge context, so it shares the same
        /// document binding as the pick methods.
        /// </summary>
        public T ConstructStrategyInBridgeContext<T>(IDrawControl drawControl) where T : IDrawingStrategy
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            return ctx.Get<T>();
        }

        /// <summary>
        /// Convenience overload that passes no ignore list.
        /// </summary>
        public IPickable PickNode(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, PickTarget pickTarget, bool allowClosestPicked, DrawingSettings drawingSettings, IProgressState progressState)
        {
            return PickNode(currents, assetAccessor, drawControl, mousePosition, pickTarget, allowClosestPicked, drawingSettings, null, progressState);
        }

        /// <summary>
        /// Builds a fresh viewport strategy on each call, renders it hidden into the control and
        /// picks the single object under the mouse position, converted by the control to pixels.
        /// The ignore list replaces the strategy's IgnoreNodes, so null here sets it to null rather
        /// than leaving it unchanged.
        /// </summary>
        public IPickable PickNode(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, PickTarget pickTarget, bool allowClosestPicked, DrawingSettings drawingSettings, List<IBaseDataModel> ignoreNodes, IProgressState progressState)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);
            drawingStrategy.IgnoreNodes = ignoreNodes;

            // By default cameras, lights and the animation path are drawn so they can be hit. A
            // non-null drawingSettings below replaces the whole settings object, and those three
            // flags then come only from the caller.
            BaseFrameContext context = new BaseFrameContext
            {
                DrawingSettings = { ShowCameras = true, ShowLights = true, ShowAnimationPath = true }
            };

            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            if (drawingSettings != null)
            {
                context.DrawingSettings = drawingSettings;
            }

            return drawingManager.PickObject(context, pickTarget, drawControl.GetPixelPosition(mousePosition), null, allowClosestPicked, progressState);
        }

        /// <summary>
        /// Returns a face index within the given part rather than an object. Unlike PickNode, the
        /// default settings keep the BaseFrameContext defaults, with no cameras or lights forced
        /// on.
        /// </summary>
        public int PickFace(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, PickTarget pickTarget, IPartInstanceDataModel part, bool allowClosestPicked, DrawingSettings drawingSettings, List<IBaseDataModel> ignoreNodes, IProgressState progressState)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);
            drawingStrategy.IgnoreNodes = ignoreNodes;

            BaseFrameContext context = new BaseFrameContext();
            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            if (drawingSettings != null)
            {
                context.DrawingSettings = drawingSettings;
            }

            return drawingManager.PickFace(context, pickTarget, drawControl.GetPixelPosition(mousePosition), part, null, allowClosestPicked, progressState);
        }

        /// <summary>
        /// Picks every object in the area spanned by the two mouse corners, each converted to
        /// pixels. No ignore list is applied here, so the strategy keeps whatever IgnoreNodes it
        /// was initialized with.
        /// </summary>
        public ICollection<IPickable> PickNodes(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, DrawingSettings drawingSettings, IProgressState progressState)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);

            BaseFrameContext context = new BaseFrameContext
            {
                DrawingSettings = { ShowCameras = true, ShowLights = true, ShowAnimationPath = true }
            };

            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            if (drawingSettings != null)
            {
                context.DrawingSettings = drawingSettings;
            }

            return drawingManager.PickObjectRange(context, pickTarget, drawControl.GetPixelPosition(mouseMin), drawControl.GetPixelPosition(mouseMax), null, progressState);
        }

        /// <summary>
        /// Same setup as PickNodes; only the drawing manager call differs, using its depth-peeling
        /// range pick.
        /// </summary>
        public ICollection<IPickable> PickNodesWithDepthPeeling(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, DrawingSettings drawingSettings, IProgressState progressState)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);

            BaseFrameContext context = new BaseFrameContext
            {
                DrawingSettings = { ShowCameras = true, ShowLights = true, ShowAnimationPath = true }
            };

            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            if (drawingSettings != null)
            {
                context.DrawingSettings = drawingSettings;
            }

            return drawingManager.PickObjectRangeWithDepthPeeling(context, pickTarget, drawControl.GetPixelPosition(mouseMin), drawControl.GetPixelPosition(mouseMax), null, progressState);
        }

        /// <summary>
        /// Range variant of PickFace. It returns face indices of the given part for the pixel area
        /// between the two corner points.
        /// </summary>
        public ICollection<int> PickFaces(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, IPartInstanceDataModel part, DrawingSettings drawingSettings, IProgressState progressState)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);

            BaseFrameContext context = new BaseFrameContext();
            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            if (drawingSettings != null)
            {
                context.DrawingSettings = drawingSettings;
            }

            return drawingManager.PickFaceRange(context, pickTarget, part, drawControl.GetPixelPosition(mouseMin), drawControl.GetPixelPosition(mouseMax), null, progressState);
        }

        /// <summary>
        /// Same setup as PickFaces. The two points go unchanged, after pixel conversion, to the
        /// drawing manager's circle-range face pick.
        /// </summary>
        public ICollection<int> PickFacesCircle(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mouseMin, Point mouseMax, PickTarget pickTarget, IPartInstanceDataModel part, DrawingSettings drawingSettings, IProgressState progressState)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);

            BaseFrameContext context = new BaseFrameContext();
            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            if (drawingSettings != null)
            {
                context.DrawingSettings = drawingSettings;
            }

            return drawingManager.PickFaceCircleRange(context, pickTarget, part, drawControl.GetPixelPosition(mouseMin), drawControl.GetPixelPosition(mouseMax), null, progressState);
        }

        /// <summary>
        /// Overload that keeps the environment visible (forceHideEnvironment false).
        /// </summary>
        public Float3 PickPosition(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, List<IBaseDataModel> ignoreNodes, IProgressState progressState, out bool hitSomething)
        {
            return PickPosition(currents, assetAccessor, drawControl, mousePosition, ignoreNodes, progressState, false, out hitSomething);
        }

        /// <summary>
        /// Returns a world position under the mouse; hitSomething is set by the drawing manager and
        /// tells whether the pick struck geometry.
        /// </summary>
        public Float3 PickPosition(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, List<IBaseDataModel> ignoreNodes, IProgressState progressState, bool forceHideEnvironment, out bool hitSomething)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);
            drawingStrategy.ForceHideEnvironment = forceHideEnvironment;

            // Appends to the strategy's existing IgnoreNodes instead of replacing them, as
            // PickNode does. A null list leaves them as they are.
            if (ignoreNodes != null)
            {
                drawingStrategy.IgnoreNodes.AddRange(ignoreNodes);
            }

            BaseFrameContext context = new BaseFrameContext();
            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            var pos = drawingManager.PickPosition(context, null, drawControl.GetPixelPosition(mousePosition), progressState, out hitSomething);

            // Every picked position is written to standard output, including when nothing was hit.
            Console.Out.WriteLine("Picked Position: " + pos.ToString());
            return pos;
        }

        /// <summary>
        /// Unlike PickPosition, the environment is always hidden here, so only scene geometry can
        /// supply the normal.
        /// </summary>
        public Float3 PickNormal(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, List<IBaseDataModel> ignoreNodes, IProgressState progressState, out bool hitSomething)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);
            drawingStrategy.ForceHideEnvironment = true;

            if (ignoreNodes != null)
            {
                drawingStrategy.IgnoreNodes.AddRange(ignoreNodes);
            }

            BaseFrameContext context = new BaseFrameContext();
            context.DrawIntoDrawControlWithoutDisplaying(drawControl);
            context.DrawingStrategy = drawingStrategy;

            return drawingManager.PickNormal(context, null, drawControl.GetPixelPosition(mousePosition), progressState, out hitSomething);
        }

        /// <summary>
        /// Runs two picks on the same frame context: normal first, then position. The hit flag of
        /// the normal pick is discarded, so HitSomething reflects only the position pick. Eye comes
        /// from the current camera, so currents.CurrentCamera must be non-null.
        /// </summary>
        public PickData Pick(ISimpleCurrents currents, IAssetAccessor assetAccessor, IDrawControl drawControl, Point mousePosition, IProgressState progressState)
        {
            var ctx = InitializeDocumentDrawingContextForDrawControl(drawControl);
            var drawingStrategy = ctx.CreateViewportDrawingStrategy();
            drawingStrategy.Initialize(currents, null, assetAccessor);
            drawingStrategy.ForceHideEnvironment = true;

            BaseFrameContext context = new BaseFrameContext();
            context.DrawIntoDrawControlWithoutDisplaying(drawControl);

            context.DrawingStrategy = drawingStrategy;

            var pickData = new PickData();
            pickData.Normal = drawingManager.PickNormal(context, null, drawControl.GetPixelPosition(mousePosition), progressState, out var _);
            pickData.Position = drawingManager.PickPosition(context, null, drawControl.GetPixelPosition(mousePosition), progressState, out var hitSomething);
            pickData.Eye = currents.CurrentCamera.Position.D;
            pickData.HitSomething = hitSomething;
            return pickData;
        }

        /// <summary>
        /// Renders a thumbnail as seen from dataModel used as the camera. A null model returns null
        /// before any context is created.
        /// </summary>
        public BitmapImage DrawCameraThumbnail(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, ISimpleCurrents simpleCurrents, IProgressState progressState)
        {
            if (dataModel == null)
            {
                return null;
            }

            var ctx = InitializeDocumentDrawingContextForDrawControl(null);
            var drawingStrategy = ctx.Get<ThumbnailProjectDrawingStrategy>();
            // The camera is set on a new SimpleCurrents object rather than on the caller's
            // instance. If dataModel is not an ICameraDataModel, the 'as' cast sets CurrentCamera
            // to null.
            var newCurrents = new SimpleCurrents(simpleCurrents);
            newCurrents.CurrentCamera = dataModel as ICameraDataModel;
            drawingStrategy.Initialize(newCurrents, null, assetAccessor);
            drawingStrategy.TargetThumbnailDataModel = dataModel;

            BaseFrameContext context = new BaseFrameContext();
            // The size is truncated to whole pixels at origin (0, 0); for example, 128.7 by 64.2
            // becomes a 128 by 64 RGBA8 target.
            context.DrawIntoOffscreenTarget(new Int32Rect(0, 0, (int)size.Width, (int)size.Height), Format.R8G8B8A8_UNorm);
            context.DrawingStrategy = drawingStrategy;
            // Turns off every overlay-type element so that only the scene appears in the
            // thumbnail.
            context.DrawingSettings.ShowAnimationPath = false;
            context.DrawingSettings.ShowLights = false;
            context.DrawingSettings.ShowManipulators = false;
            context.DrawingSettings.ShowOverlays = false;
            context.DrawingSettings.ShowPhysicsPath = false;
            context.DrawingSettings.ShowWorldAxes = false;
            context.DrawingSettings.ShowSelections = false;

            // This passes false as the second argument, while node thumbnails pass true.
            return drawingManager.DrawFrameIntoBitmapImage(context, false, progressState);
        }

        /// <summary>
        /// Node thumbnail with the model's own materials kept.
        /// </summary>
        public BitmapImage DrawNodeThumbnail(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, ISimpleCurrents simpleCurrents, IProgressState progressState)
        {
            return DoDrawNodeThumbnail(dataModel, assetAccessor, size, simpleCurrents, progressState, true);
        }

        /// <summary>
        /// Node thumbnail with model materials wiped.
        /// </summary>
        public BitmapImage DrawNodeThumbnailWithoutMaterials(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, ISimpleCurrents simpleCurrents, IProgressState progressState)
        {
            return DoDrawNodeThumbnail(dataModel, assetAccessor, size, simpleCurrents, progressState, false);
        }

        /// <summary>
        /// Shared body of both node-thumbnail variants. Unlike the camera thumbnail, the caller's
        /// currents are used as given. The null draw control means the bridge context is looked up
        /// for the device context of a null target.
        /// </summary>
        private BitmapImage DoDrawNodeThumbnail(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, ISimpleCurrents simpleCurrents, IProgressState progressState, bool includeModelMaterials)
        {
            if (dataModel == null)
            {
                return null;
            }

            var ctx = InitializeDocumentDrawingContextForDrawControl(null);
            var drawingStrategy = ctx.Get<ThumbnailProjectDrawingStrategy>();
            drawingStrategy.Initialize(simpleCurrents, null, assetAccessor);
            drawingStrategy.TargetThumbnailDataModel = dataModel;
            // Inverts the flag, so includeModelMaterials true becomes WipeMaterialsOnModels false
            // and materials are kept.
            drawingStrategy.WipeMaterialsOnModels = !includeModelMaterials;

            BaseFrameContext context = new BaseFrameContext();
            context.DrawIntoOffscreenTarget(new Int32Rect(0, 0, (int)size.Width, (int)size.Height), Format.R8G8B8A8_UNorm);
            context.DrawingStrategy = drawingStrategy;
            context.DrawingSettings.ShowAnimationPath = false;
            context.DrawingSettings.ShowLights = false;
            context.DrawingSettings.ShowManipulators = false;
            context.DrawingSettings.ShowOverlays = false;
            context.DrawingSettings.ShowPhysicsPath = false;
            context.DrawingSettings.ShowWorldAxes = false;
            context.DrawingSettings.ShowSelections = false;

            return drawingManager.DrawFrameIntoBitmapImage(context, true, progressState);
        }
    }
}
