/*
 * Base class for the snapshot strategies. It passes the document context, scene, light, model
 * visualization, ID mappings and cut plane user on to AProjectDrawingStrategy, and it keeps the
 * camera, background, toolkit and global settings as public properties whose values are set once
 * in the constructor. Selection, model picking and face picking are switched off here:
 * IsSelectionPassRequired returns false and the three build methods add nothing to their passes.
 * That leaves the world pass as the part each subclass fills in.
 */
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public abstract class ASnapshotProjectDrawingStrategy : AProjectDrawingStrategy
    {
        /// <summary>
        /// Stored on the base strategy, so code reading the base property sees the same value;
        /// nothing in these strategies reads it.
        /// </summary>
        public new bool ForceHideEnvironment { get { return base.ForceHideEnvironment; } set { base.ForceHideEnvironment = value; } }

        public IGlobalDrawingSettings globalDrawingSettings { get; private set; }

        /// <summary>
        /// Read by NormalSnapshotDrawingStrategy and GroundMaskSnapshotDrawingStrategy to put the
        /// current camera on world passes.
        /// </summary>
        public CameraUser cameraUser { get; private set; }

        public BackgroundUser backgroundUser { get; private set; }

        public IToolKit toolkit { get; private set; }

        protected ASnapshotProjectDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {            
            this.backgroundUser = backgroundUser;
            this.toolkit = toolkit;
            this.globalDrawingSettings = globalDrawingSettings;
            this.cameraUser = cameraUser;
        }

        #region ISnapshotProjectDrawingStrategy Members

        /// <summary>
        /// Always false for snapshots, which matches BuildSelectionPassData below adding nothing to
        /// its pass.
        /// </summary>
        public override bool IsSelectionPassRequired()
        {
            return false;
        }

        public override void BuildSelectionPassData(IDrawingPass drawingPass)
        {
            
        }

        #endregion

        #region IModelPickingProjectDrawingStrategy Members

        /// <summary>
        /// Adds nothing, so a picking pass built through a snapshot strategy holds no drawables
        /// from it.
        /// </summary>
        public override void BuildPickingPassData(IDrawingPass pass)
        {
            
        }

        #endregion

        #region IFacePickingProjectDrawingStrategy Members

        /// <summary>
        /// Ignores the part argument and adds nothing to the pass.
        /// </summary>
        public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
        {
            
        }

        #endregion
    }
}
