/*
 * Renders a snapshot as the normal snapshot strategy does, but swaps each drawable's material for
 * a flat colour. The colour comes from the drawable's emissive colour, so only self-lit surfaces
 * keep a colour. The swap runs through a hook that is set up before the models are built.
 */
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class IncandescenceSnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public IncandescenceSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser) : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
        }

        protected override void PreBuildModelsHook(IDrawingPass pass)
        {
            // Plain assignment, so this replaces any hook already on the drawing state. Every call
            // makes a new ColorMaterial, so no material object is shared between drawables.
            pass.DrawingState.ModifyDrawablesHook = d =>
            {
                // GenericMaterial keeps only its EmissiveColor, ColorMaterial is left untouched,
                // and every other material type becomes black.
                if (d.Material is GenericMaterial)
                    d.Material = new ColorMaterial() { Color = ((GenericMaterial)d.Material).EmissiveColor };
                else if (!(d.Material is ColorMaterial))
                    d.Material = new ColorMaterial() { Color = Color4F.Black };

                // Returns true for every drawable; the hook never rejects one.
                return true;
            };
        }
    }
}
