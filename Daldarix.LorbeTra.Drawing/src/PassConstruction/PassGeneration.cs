/*
 * Builds the ordered pass sequences the renderer runs, by handing each request to one of the
 * injected specialised generators and joining their outputs. PassGenerateFrame picks a set of
 * generator outputs by the frame's DrawingStrategy.FrameType and chains them into fixed slots.
 * Each picking method creates one DrawingPass, has pickingPassGenerator fill it for the mouse
 * input, then has the frame's DrawingStrategy build that pass's data, and returns it alone in a
 * new PassSequence. The support and baking methods forward to their generators, and the support
 * method also chains three results. The only state is the readonly generator references set once
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// Holds no per-frame state, so each method's result depends only on its arguments and what the
    /// injected generators return.
    /// </summary>
    public class PassGeneration : IPassGeneration
    {
        #region Fields

        private readonly IDeviceAdapterContext deviceAdapterContext;

        private readonly IPostProcessingPassGenerator postProcessingPassGenerator;
        /// <summary>
        /// Used only for the support sequence; the main frame's shadow slot comes from
        /// environmentShadowPassGenerator instead.
        /// </summary>
        private readonly IShadowPassGenerator shadowPassGenerator;
        private readonly IOverlayPassGenerator overlayPassGenerator;
        private readonly IEnvironmentMapPassGenerator environmentMapPassGenerator;
        private readonly IPlanarReflectionPassGenerator planarReflectionPassGenerator;
        private readonly IPickingPassGenerator pickingPassGenerator;
        private readonly IWorldPassGenerator worldPassGenerator;
        private readonly ISelectionPassGenerator selectionPassGenerator;
        private readonly IAccumulationPassGenerator accumulationPassGenerator;
        /// <summary>
        /// These two are held as concrete classes rather than interfaces;
        /// GeometryBakingPassGenerator also defines the BakingTypeEnum that the baking methods
        /// take.
        /// </summary>
        private readonly EnvironmentShadowPassGenerator environmentShadowPassGenerator;
        private readonly GeometryBakingPassGenerator geometryBakingGenerator;

        #endregion
        public PassGeneration(IDeviceAdapterContext deviceAdapterContext,
            IPostProcessingPassGenerator postProcessingPassGenerator, IShadowPassGenerator shadowPassGenerator,
            IOverlayPassGenerator overlayPassGenerator, IEnvironmentMapPassGenerator environmentMapPassGenerator,
            IPickingPassGenerator pickingPassGenerator,
            IWorldPassGenerator worldPassGenerator, ISelectionPassGenerator selectionPassGenerator,
            IPlanarReflectionPassGenerator planarReflectionPassGenerator, IAccumulationPassGenerator accumulationPassGenerator,
            EnvironmentShadowPassGenerator environmentShadowPassGenerator, GeometryBakingPassGenerator geometryBakingGenerator)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            this.geometryBakingGenerator = geometryBakingGenerator;
            this.environmentShadowPassGenerator = environmentShadowPassGenerator;
            this.postProcessingPassGenerator = postProcessingPassGenerator;
            this.shadowPassGenerator = shadowPassGenerator;
            this.overlayPassGenerator = overlayPassGenerator;
            this.environmentMapPassGenerator = environmentMapPassGenerator;
            this.pickingPassGenerator = pickingPassGenerator;
            this.worldPassGenerator = worldPassGenerator;
            this.selectionPassGenerator = selectionPassGenerator;
            this.planarReflectionPassGenerator = planarReflectionPassGenerator;
            this.accumulationPassGenerator = accumulationPassGenerator;
        }

        #region Public Methods and Operators

        /// <summary>
        ///   Produces unique passes based on properties on the frame that can be rendered
        /// </summary>
        public IPassSequence PassGenerateFrame(BaseFrameContext frame)
        {
            // Each of the three branches below assigns this, so the null start is only a
            // placeholder before the frame type is checked.
            IPassSequence passes = null;

            // Selection-only frames fill just two of the slots used by a full frame: fullscreen at
            // index 2 and selection at index 4, the same indices they hold in the eight-entry
            // array in the last branch. The other entries are left null.
            if (frame.DrawingStrategy.FrameType == QueueFrameType.SelectionOnly)
            {
                // The fullscreen post-processing passes are produced here too, not only the
                // selection passes, so selection drawing still has the fullscreen slot of a full
                // frame.
                IPassSequence fullscreenPasses = postProcessingPassGenerator.GenerateFullscreenPasses(frame);
                IPassSequence selectionPasses = selectionPassGenerator.GeneratePasses(frame);
                passes = PassSequence.ChainSequence(new IPassSequence[]
                                                    {null, null, fullscreenPasses, null, selectionPasses, null, null});
            }
            else if (frame.DrawingStrategy.FrameType == QueueFrameType.MouseOverDraw)
            {
                // Mouse-over frames only redraw the manipulator. It sits at index 6 of an
                // eight-entry array, matching its position in the full-frame array.
                IPassSequence manipulatorPasses = worldPassGenerator.GenerateManipulatorPass(frame);
                passes = PassSequence.ChainSequence(new IPassSequence[]
                                                    {null, null, null, null, null, null, manipulatorPasses, null});
            }
            else
            {
                // A full frame calls all eight generator outputs first. The order of these calls
                // differs from the order of the array below; the array alone sets where each
                // sequence sits in the chain.
                IPassSequence worldPasses = worldPassGenerator.GeneratePasses(frame);
                // The shadow slot of a drawn frame uses environmentShadowPassGenerator;
                // shadowPassGenerator is used only by GenerateSupportPasses.
                IPassSequence shadowPasses = environmentShadowPassGenerator.GeneratePasses(frame);
                IPassSequence fullscreenPasses = postProcessingPassGenerator.GenerateFullscreenPasses(frame);
                IPassSequence selectionPasses = selectionPassGenerator.GeneratePasses(frame);
                IPassSequence accumulationPasses = accumulationPassGenerator.GenerateAccumulationPasses(frame);

                // White balance is a separate fullscreen sequence from the same post-processing
                // generator. It is placed after selection and before the manipulator, not next to
                // the other fullscreen passes.
                IPassSequence whiteBalance = postProcessingPassGenerator.GenerateFullscreenWhiteBalancePasses(frame);
                IPassSequence manipulatorPasses = worldPassGenerator.GenerateManipulatorPass(frame);
                IPassSequence overlayPasses = overlayPassGenerator.GeneratePasses(frame);

                // Slot order: shadow, world, fullscreen, accumulation, selection, white balance,
                // manipulator, overlay. The two shorter arrays above follow this indexing.
                passes = PassSequence.ChainSequence(new IPassSequence[]
                                                    {
                                                        shadowPasses, worldPasses, fullscreenPasses, accumulationPasses, selectionPasses, whiteBalance, manipulatorPasses,
                                                        overlayPasses
                                                    });
            }

            return passes;
        }

        public IPassSequence PrePickFrameObject(BaseFrameContext frame, Point mousePosition, PickTarget pickTarget,
            List<IPickable> ignoreNodes)
        {
            IPassSequence passSequence = new PassSequence();

            // Single-point object picking uses the Picking pass type and turns wireframe off
            // before the generator and the strategy see the pass.
            var pickingPass = new DrawingPass(frame, this, DrawingPassTypes.Picking);
            pickingPass.DrawingState.AllowWireframe = false;

            // The generator sets up the pass for the point first; only then does the drawing
            // strategy build the pass data on that same pass, so the two calls must stay in this
            // order.
            this.pickingPassGenerator.GenerateObjectPicking(pickingPass, mousePosition, pickTarget, ignoreNodes);
            frame.DrawingStrategy.BuildPickingPassData(pickingPass);

            // Add these passes for later comparison  
            passSequence.Passes.Add(pickingPass);
            // Each picking method returns a sequence holding exactly one pass.
            return passSequence;
        }

        public IPassSequence PrePickFrameFace(BaseFrameContext frame, Point mousePosition, PickTarget pickTarget, IPartInstanceDataModel part,
            List<IPickable> ignoreNodes)
        {
            IPassSequence passSequence = new PassSequence();

            // Face picking uses PickingFace and builds data through BuildFacePickingPassData with
            // the given part, instead of the object path's BuildPickingPassData.
            var pickingPass = new DrawingPass(frame, this, DrawingPassTypes.PickingFace);
            pickingPass.DrawingState.AllowWireframe = false;

            this.pickingPassGenerator.GenerateFacePicking(pickingPass, mousePosition, pickTarget, ignoreNodes);
            frame.DrawingStrategy.BuildFacePickingPassData(pickingPass, part);

            // Add these passes for later comparison  
            passSequence.Passes.Add(pickingPass);
            return passSequence;
        }

        public IPassSequence PrePickFramePosition(BaseFrameContext frame, Point mousePosition,
            List<IPickable> ignoreNodes)
        {
            IPassSequence passSequence = new PassSequence();
            // Position picking takes no PickTarget and leaves AllowWireframe as the DrawingPass
            // constructor sets it.
            DrawingPass positionPass = new DrawingPass(frame, this, DrawingPassTypes.PickingPosition);
            pickingPassGenerator.GeneratePositionPicking(positionPass, mousePosition, ignoreNodes);
            frame.DrawingStrategy.BuildPickingPassData(positionPass);
            // Add these passes for later comparison  
            passSequence.Passes.Add(positionPass);
            return passSequence;
        }

        public IPassSequence PrePickFrameNormal(BaseFrameContext frame, Point mousePosition,
            List<IPickable> ignoreNodes)
        {
            IPassSequence passSequence = new PassSequence();
            // Normal picking reuses the PickingPosition pass type; only the generator call,
            // GenerateNormalPicking, differs from PrePickFramePosition.
            DrawingPass positionPass = new DrawingPass(frame, this, DrawingPassTypes.PickingPosition);
            pickingPassGenerator.GenerateNormalPicking(positionPass, mousePosition, ignoreNodes);
            frame.DrawingStrategy.BuildPickingPassData(positionPass);
            // Add these passes for later comparison  
            passSequence.Passes.Add(positionPass);
            return passSequence;
        }

        /// <summary>
        /// Takes a rectangle given by two mouse points instead of one point. Unlike
        /// PrePickFrameObject, it does not set AllowWireframe.
        /// </summary>
        public IPassSequence PrePickFrameObjectRange(BaseFrameContext frame, Point mousemin, Point mousemax, PickTarget pickTarget, List<IPickable> ignoreNodes)
        {
            IPassSequence passSequence = new PassSequence();

            var pickingPass = new DrawingPass(frame, this, DrawingPassTypes.Picking);

            this.pickingPassGenerator.GenerateObjectRangePicking(pickingPass, mousemin, mousemax, pickTarget, ignoreNodes);
            frame.DrawingStrategy.BuildPickingPassData(pickingPass);

            // Add these passes for later comparison  
            passSequence.Passes.Add(pickingPass);
            return passSequence;
        }

        /// <summary>
        /// Here ignoreNodes is a List of int rather than the List of IPickable the point methods
        /// take, and it is passed unchanged to the face range generator.
        /// </summary>
        public IPassSequence PrePickFrameFaceRange(BaseFrameContext frame, Point mousemin, Point mousemax, PickTarget pickTarget, IPartInstanceDataModel part, List<int> ignoreNodes)
        {
            IPassSequence passSequence = new PassSequence();

            var pickingPass = new DrawingPass(frame, this, DrawingPassTypes.PickingFace);

            this.pickingPassGenerator.GenerateFaceRangePicking(pickingPass, mousemin, mousemax, pickTarget, ignoreNodes);
            frame.DrawingStrategy.BuildFacePickingPassData(pickingPass, part);

            // Add these passes for later comparison  
            passSequence.Passes.Add(pickingPass);
            return passSequence;
        }

        /// <summary>
        /// Same inputs and flow as PrePickFrameFaceRange; only the generator method differs,
        /// GenerateFaceCircleRangePicking, which receives the same mousemin and mousemax pair.
        /// </summary>
        public IPassSequence PrePickFrameFaceCircleRange(BaseFrameContext frame, Point mousemin, Point mousemax, PickTarget pickTarget, IPartInstanceDataModel part, List<int> ignoreNodes)
        {
            IPassSequence passSequence = new PassSequence();

            var pickingPass = new DrawingPass(frame, this, DrawingPassTypes.PickingFace);

            this.pickingPassGenerator.GenerateFaceCircleRangePicking(pickingPass, mousemin, mousemax, pickTarget, ignoreNodes);
            frame.DrawingStrategy.BuildFacePickingPassData(pickingPass, part);

            // Add these passes for later comparison  
            passSequence.Passes.Add(pickingPass);
            return passSequence;
        }

        #region Supporting Drawing Pass Sequences

        /// <summary>
        /// This generates passes needed to prepare supporting data (such as shadow maps,
        /// reflection maps, etc) that are later used in the real frame draw.
        /// </summary>
        public IPassSequence GenerateSupportPasses(BaseFrameContext frame)
        {
            // Three generators each return a sequence, and they are chained in this order: shadow,
            // environment map, planar reflection.
            IPassSequence shadowSequence = shadowPassGenerator.GeneratePasses(frame);
            IPassSequence envMapSequence = environmentMapPassGenerator.GeneratePasses(frame);
            IPassSequence planarReflSequence = planarReflectionPassGenerator.GenerateSupportPasses(frame);

            // Unlike the frame arrays, no slot here is left null; all three results are always
            // passed to ChainSequence.
            IPassSequence unifiedSequence = PassSequence.ChainSequence(new[] { shadowSequence, envMapSequence, planarReflSequence });

            return unifiedSequence;
        }

        #endregion

        #region Baking Pass Sequences

        /// <summary>
        /// This generates the passes that prepare a part mesh for baking
        /// </summary>
        public IPassSequence PassGeneratePreBakingFrame(BaseFrameContext frame, Guid partGuid, IMeshWrapper partMesh)
        {
            // Forwards the part's Guid and mesh wrapper to the baking generator and returns its
            // sequence unchanged.
            IPassSequence preBakingSequence = geometryBakingGenerator.GeneratePreBakingMeshPasses(frame, partGuid, partMesh);

            return preBakingSequence;
        }

        /// <summary>
        /// This generates the passes that bake a part mesh into a result texture
        /// </summary>
        public IPassSequence PassGenerateBakingFrame(BaseFrameContext frame, Guid partGuid, Matrix34 transform, Guid resultGuid, Int2 res, GeometryBakingPassGenerator.BakingTypeEnum bakeType)
        {
            // Identifies the part by Guid and the output by resultGuid, and forwards res, the
            // transform and the bake type unchanged.
            IPassSequence bakingSequence = geometryBakingGenerator.GenerateBakingMeshPasses(frame, partGuid, transform, resultGuid, res, bakeType);
            return bakingSequence;
        }

        /// <summary>
        /// This generates the passes that bake data into the vertices of a mesh
        /// </summary>
        public IPassSequence PassGenerateVertexBakingFrame(BaseFrameContext frame, IMesh partMesh, Matrix34 transform, GeometryBakingPassGenerator.BakingTypeEnum bakeType)
        {
            // Takes the IMesh itself rather than a part Guid and has no result Guid or res,
            // because the data goes into the mesh vertices.
            IPassSequence bakingSequence = geometryBakingGenerator.GenerateVertexBakingMeshPasses(frame, partMesh, transform, bakeType);
            return bakingSequence;
        }
        #endregion

        #endregion
    }
}
