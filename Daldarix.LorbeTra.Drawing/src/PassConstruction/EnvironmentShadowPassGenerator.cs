/*
 * Schedules and builds ground shadow maps for environment objects, one cached map per map ID.
 * During a frame, RequestShadowMap hands back the cached render target and queues a render request
 * only when the cached entry no longer matches the requested quality or placement, or has been
 * invalidated. GeneratePasses then turns each queued request into a three-pass sequence: a
 * top-down orthographic accumulation pass, then two blur passes that end in the cached map. It
 * empties the queue afterwards. Models added to an accumulation pass through
 * SetupModelWithinEnvironmentShadowPass become many additive instances, one per hemisphere sample
 * direction. ShowEnvironmentShadowPass projects a finished map onto a flat ground patch in chassis
 * model passes.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using static Daldarix.Common.Graphics.Material.MaterialDescription;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Pass;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class EnvironmentShadowPassGenerator
    {
        /// <summary>
        /// When false, RequestShadowMap and GeneratePasses return null straight away, so no map is
        /// handed out and no pass is built.
        /// </summary>
        private bool environmentShadowEnabled = true;

        public bool ShadowEnabled
        {
            get { return environmentShadowEnabled; }
            set { environmentShadowEnabled = value; }
        }
        private readonly IPassGeneration passGeneration;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IToolKit toolKit;

        private readonly EnvironmentShadowMapStorage environmentShadowMapStorage;

        /// <summary>
        /// Requests queued between GeneratePasses calls, with at most one per map ID.
        /// </summary>
        List<EnvironmentShadowRequest> requests = new List<EnvironmentShadowRequest>();
        private readonly bool useBoxes = false;
        private readonly bool alwaysRenderShadowMaps = false;
        /// <summary>
        /// Set only while GeneratePasses runs, so that RequestShadowMap never adds to the list
        /// being iterated and then cleared.
        /// </summary>
        bool currentlyProcessingRequests;
        /// <summary>
        /// While set, RequestShadowMap still creates entries but returns null instead of the map.
        /// </summary>
        bool blockShadowMapCreation = false;

        public EnvironmentShadowPassGenerator(IPassGeneration passGeneration, IGlobalDrawingSettings globalDrawingSettings, IToolKit toolKit, EnvironmentShadowMapStorage environmentShadowMapStorage)
        {
            this.passGeneration = passGeneration;
            this.environmentShadowMapStorage = environmentShadowMapStorage;
            this.globalDrawingSettings = globalDrawingSettings;
            this.toolKit = toolKit;
        }

        /// <summary>
        /// Makes sure a cache entry with a built target exists, even when the call ends up
        /// returning null. The map is returned straight away, although it may only be rendered
        /// later, once GeneratePasses runs. A request is queued only if no request for this ID is
        /// pending and the entry is out of date.
        /// </summary>
        public RenderTarget RequestShadowMap(BaseFrameContext frame, Guid mapID, OrientedBox obb, int qualityLevel, IDeviceContext deviceContext)
        {
            if (!environmentShadowEnabled) return null;
            if (globalDrawingSettings.EnableRealTimePerformanceMode) return null;
            if (deviceContext.IsMemoryControlEnabled(MemoryControlType.ForceDisableShadows)) return null;

            EnvironmentShadowMapEntry entry = environmentShadowMapStorage.AcquireCacheEntry(mapID);

            if (entry == null)
            {
                entry = environmentShadowMapStorage.CreateEntry(mapID);
            }

            if (entry.Map == null)
            {
                entry.BuildTarget();
            }

            if (!currentlyProcessingRequests)
            {
                EnvironmentShadowRequest request = new EnvironmentShadowRequest()
                {
                    MapID = mapID,
                    OrientedBox = obb,
                    QualityLevel = qualityLevel
                };

                // Linear search by MapID: the first request for a map wins, and later calls with
                // another box or quality are ignored until the queue is cleared.
                bool duplicate = false;
                foreach (EnvironmentShadowRequest req in requests)
                {
                    if (req.MapID == request.MapID)
                    {
                        duplicate = true;
                        break;
                    }
                }

                if (!duplicate)
                {
                    // The entry is marked current at queue time rather than after rendering.
                    // Repeated requests for the same ID therefore see it as current and add
                    // nothing.
                    if (!ShadowMapIsCurrent(frame, entry, request))
                    {
                        SetShadowMapToCurrent(frame, entry, request);
                        requests.Add(request);
                    }
                }
            }

            if (blockShadowMapCreation) return null;
            return entry.Map;
        }

        /// <summary>
        /// Appends each request's passes in queue order. The result is an empty sequence when
        /// nothing was queued.
        /// </summary>
        public IPassSequence GeneratePasses(BaseFrameContext frame)
        {
            if (!environmentShadowEnabled) return null;

            // Both flags are raised for the whole loop and lowered only after the queue is
            // cleared.
            currentlyProcessingRequests = true;
            blockShadowMapCreation = true;
            IPassSequence passes = new PassSequence();
            for (int i = 0; i < requests.Count; i++)
            {
                EnvironmentShadowRequest request = requests[i];

                passes.Passes.AddRange(GenerateEnvironmentShadowPasses(frame, request).Passes);
            }

            requests.Clear();
            blockShadowMapCreation = false;
            currentlyProcessingRequests = false;

            return passes;
        }

        private IPassSequence GenerateEnvironmentShadowPasses(BaseFrameContext frame, EnvironmentShadowRequest req)
        {
            // The entry is expected to exist because RequestShadowMap created it before queuing
            // the request.
            EnvironmentShadowMapEntry entry = environmentShadowMapStorage.AcquireCacheEntry(req.MapID);

            IPassSequence passes = GenerateEnvironmentShadowPass(frame, entry);

            return passes;
        }

        /// <summary>
        /// Returns false, forcing a re-render, when any of these holds: the quality differs;
        /// always-render is set; the quality is above 2 and the box matrix moved beyond 1e-5; a
        /// recheck is pending and the b axis moved beyond 0.01 or the height d.Y moved more than
        /// 0.1; the entry is invalidated on a final draw; or it is the first frame. Example: a
        /// quality-2 entry whose box slides 5 units sideways without a recheck flag stays current,
        /// and the old map is reused.
        /// </summary>
        private bool ShadowMapIsCurrent(BaseFrameContext frame, EnvironmentShadowMapEntry entry, EnvironmentShadowRequest req)
        {
            if (req.QualityLevel != entry.QualityLevel) return false;

            if (alwaysRenderShadowMaps) return false;

            if (entry.QualityLevel > 2)
            {
                if (!entry.Location.Matches(req.OrientedBox.matrix, 0.00001f))
                {
                    return false;
                }
            }

            if (entry.RecheckOrientation)
            {
                if (!entry.Location.b.Matches(req.OrientedBox.matrix.b, 0.01f)
                    || Math.Abs(entry.Location.d.Y - req.OrientedBox.matrix.d.Y) > 0.1f)
                {
                    return false;
                }
            }

            if (entry.Invalidated && frame.FinalDraw) return false;

            if (entry.FirstFrame) return false;

            return true;
        }

        /// <summary>
        /// Copies the request into the entry and clears FirstFrame, Invalidated and
        /// RecheckOrientation, so ShadowMapIsCurrent reports true until something changes.
        /// </summary>
        private void SetShadowMapToCurrent(BaseFrameContext frame, EnvironmentShadowMapEntry entry, EnvironmentShadowRequest req)
        {
            entry.Location = req.OrientedBox.matrix;

            entry.QualityLevel = req.QualityLevel;
            entry.FirstFrame = false;

            Float3 groundCenter;
            Float2 groundSize;
            float groundAzimuth;

            ComputeGroundProjectionDataFromOBB(req.OrientedBox, frame.AccumulationFrame, out groundCenter, out groundSize, out groundAzimuth);

            entry.GroundCenter = groundCenter;
            entry.GroundSize = groundSize;
            entry.GroundAzimuth = groundAzimuth;
            entry.Invalidated = false;
            entry.RecheckOrientation = false;
            entry.AccumulationFrame = frame.AccumulationFrame;
        }

        /// <summary>
        /// The ground center is the box origin dropped to y = 0, and the azimuth comes from the
        /// box's c axis. Each size is the box radius along the azimuth direction or its
        /// perpendicular, padded by 4 units. Example: radii 2 and 1 give groundSize (6, 5).
        /// </summary>
        private void ComputeGroundProjectionDataFromOBB(OrientedBox obb, int accumFrame, out Float3 groundCenter, out Float2 groundSize, out float groundAzimuth)
        {
            groundCenter = new Float3(obb.matrix.d.X, 0, obb.matrix.d.Z);

            groundAzimuth = Float3.CalculateTheta(obb.matrix.c);
            Float3 normal = Float3.FromPolar(groundAzimuth, 0, 1);
            // This is the normal turned a quarter turn about Y, with its Y component set to zero.
            Float3 right = new Float3(-normal.Z, 0, normal.X);

            groundSize = new Float2(obb.CalculateAxialRadius(normal) + 4.0f, obb.CalculateAxialRadius(right) + 4.0f);
        }

        /// <summary>
        /// Pass order matters because each pass reads the target written by the one before. Pass0
        /// renders the casters into a temporary target, pass1 blurs that into a second temporary,
        /// and pass2 blurs it again into the entry's persistent map.
        /// </summary>
        private IPassSequence GenerateEnvironmentShadowPass(BaseFrameContext frame, EnvironmentShadowMapEntry entry)
        {
            DrawingPass pass0 = new DrawingPass(frame, passGeneration, DrawingPassTypes.ModelEnvironmentShadowMap);

            pass0.DrawingTarget.SetTemporaryRenderTarget(entry.Map.Resolution, entry.Map.Format, 0, true);
            // Clearing to black gives additive accumulation a zero starting color.
            pass0.DrawingTarget.ClearColor = new Color4(0f, 0f, 0f, 1f);
            pass0.DrawingTarget.EnableClearColor = true;

            pass0.DrawingTarget.EnableClearDepth = true;

            // The horizontal axes carry the footprint extents and the third axis points down. This
            // matches the orientation ShowEnvironmentShadowPass later uses to lay the map onto the
            // ground.
            Matrix34 cameraMatrix = new Matrix34(Float3.FromPolar(entry.GroundAzimuth, 0, 1) * entry.GroundSize.X,
                                                 Float3.FromPolar(entry.GroundAzimuth + MathConstants.PiOverTwo, 0, 1) * entry.GroundSize.Y,
                                                 -Float3.YAxis, entry.GroundCenter);

            Frustum fustrum = new Frustum();
            fustrum.CameraType = CameraTypes.Ortho;
            fustrum.AspectRatio = 1;
            fustrum.CameraMatrix = cameraMatrix;
            fustrum.FarPlane = 1.01f;
            fustrum.NearPlane = -0.01f;
            fustrum.OrthoHeight = 1.0f;
            pass0.DrawingCamera.ViewFrustum = fustrum;
            pass0.DrawingCamera.BlockDistanceRecalculation = true;
            pass0.DrawingCamera.DisableFrustumCulling = true;

            // The drawing strategy fills pass0 with whatever is to cast into the map with this ID.
            frame.DrawingStrategy.BuildEnvironmentShadowPassData(pass0, entry.MapID);

            // Pass1 writes here while it reads pass0's texture, so this has to be a second target
            // of the same size and format.
            RenderTarget temporary = frame.DrawTargetManager.GetTemporaryRenderTarget(entry.Map.Resolution, entry.Map.Format, 0, pass0.DrawingTarget.TargetTexture, frame.DeviceContext);

            DrawingPass pass1 = new DrawingPass(frame, passGeneration, DrawingPassTypes.ModelEnvironmentShadowMap);

            pass1.DrawingTarget.SetRenderTarget(temporary, true);
            pass1.DrawingTarget.ClearColor = new Color4(0f, 0f, 0f, 1f);
            pass1.DrawingTarget.EnableClearDepth = true;
            pass1.DrawingTarget.EnableClearColor = true;

            PostProcessMaterial material0 = new PostProcessMaterial();
            material0.PostProcessMap = pass0.DrawingTarget.TargetTexture;
            material0.PostProcessFilter = PostProcessFilterEnum.GaussianCombined3;

            pass1.DrawList.AddDrawable(material0, toolKit.ScreenQuad, Matrix34.Identity);

            DrawingPass pass2 = new DrawingPass(frame, passGeneration, DrawingPassTypes.ModelEnvironmentShadowMap);

            // Only this last blur writes the persistent map, and everything before it lives in
            // temporaries.
            pass2.DrawingTarget.SetRenderTarget(entry.Map, true);
            pass2.DrawingTarget.ClearColor = new Color4(0f, 0f, 0f, 1f);
            pass2.DrawingTarget.EnableClearDepth = true;
            pass2.DrawingTarget.EnableClearColor = true;

            PostProcessMaterial material1 = new PostProcessMaterial();
            material1.PostProcessMap = temporary;
            material1.PostProcessFilter = PostProcessFilterEnum.GaussianCombined3;

            pass2.DrawList.AddDrawable(material1, toolKit.ScreenQuad, Matrix34.Identity);

            PassSequence sequence = new PassSequence();
            sequence.Passes.Add(pass0);
            sequence.Passes.Add(pass1);
            sequence.Passes.Add(pass2);

            return sequence;
        }

        /// <summary>
        /// Sample counts per model: 256 normally, 1024 once the frame context reports an
        /// accumulation frame above zero.
        /// </summary>
        const int mainSamples = 256;
        const int accumSamples = 1024;

        /// <summary>
        /// Adds a model to an accumulation pass as instanced draws, one per sample direction. The
        /// first model creates the instanced drawable. Later models are found through
        /// SearchPassForProjections and inserted into that same instance list. Nothing is drawn
        /// when there is no entry for shadowID.
        /// </summary>
        public void SetupModelWithinEnvironmentShadowPass(IDrawingPass drawingPass, IMeshWrapper mesh, Matrix34 worldMatrix, bool locallit, Guid sceneGuid, Guid shadowID)
        {
            EnvironmentShadowMapEntry entry = environmentShadowMapStorage.AcquireCacheEntry(shadowID);

            if (entry == null) return;

            int samples = mainSamples;
            if (drawingPass.FrameContext.AccumulationFrame > 0) samples = accumSamples;

            SpecialOutputMaterial som = new SpecialOutputMaterial();

            if (entry.QualityLevel > 1)
            {
                som.OutputType = SpecialOutputEnum.RenderShadowWrite;
            }
            else
            {
                som.OutputType = SpecialOutputEnum.RenderShadowWriteQ0;
            }

            // Each sample adds 1/samples under One/One additive blending. Example: with 256
            // samples, a texel covered by 64 of them sums to 64/256 = 0.25, and one covered by all
            // of them reaches 1.
            som.BrightColor = new Color4F(1.0f / samples, 1.0f / samples, 1.0f / samples, 1.0f / samples);

            DrawState drawState = new DrawState();
            drawState.ControlDepthTest = true;
            drawState.EnableColorWrite = SharpDX.Direct3D11.ColorWriteMaskFlags.All;
            drawState.EnableDepthWrite = true;
            drawState.EnableDepthTest = true;
            drawState.DepthFunction = Compare.LessEqual;

            drawState.BlendOperation = BlendOperation.Add;
            drawState.SourceBlend = Blend.One;
            drawState.DestinationBlend = Blend.One;

            drawState.AlphaSourceBlend = Blend.One;
            drawState.AlphaDestinationBlend = Blend.One;
            drawState.AlphaBlendOperation = BlendOperation.Add;

            // These material values match instance 0. Each instance then sets its own direction
            // and depth constants.
            som.ModelProjectionDirection = CalculateModelProjectionDirection(0);
            som.ModelProjectionDepth = 1.0f - (1.0f / (samples));

            IDrawableSubListEntry ds = SearchPassForProjections(drawingPass);
            if (ds == null)
            {
                BuildInitialDrawableListForModelProjection(drawingPass, som, samples, drawState, mesh, worldMatrix, locallit, sceneGuid);
            }
            else
            {
                BuildSubsequentDrawableInstancesForModelProjection(ds, samples, mesh, worldMatrix);
                // A model with forced symmetry also gets a mirrored copy of every sample.
                if (mesh.ForceSymmetry)
                {
                    BuildSubsequentDrawableInstancesForModelProjection(ds, samples, mesh, mesh.ForcedSymmetricPlane.BuildFlipMatrix() * worldMatrix);
                }
            }
        }

        /// <summary>
        /// Draws the map only in ChassisModel passes and only when an entry exists. The footprint
        /// is recomputed from the current box, so the patch follows the object even while the
        /// cached map is reused.
        /// </summary>
        public void ShowEnvironmentShadowPass(IDrawingPass drawingPass, Guid envShadowGuid, OrientedBox obb, float shadowintensity)
        {
            EnvironmentShadowMapEntry entry = environmentShadowMapStorage.AcquireCacheEntry(envShadowGuid);
            if (entry == null) return;

            if (drawingPass.DrawingPassType != DrawingPassTypes.ChassisModel) return;

            Float3 groundCenter;
            Float2 groundSize;
            float groundAzimuth;

            ComputeGroundProjectionDataFromOBB(obb, drawingPass.FrameContext.AccumulationFrame, out groundCenter, out groundSize, out groundAzimuth);

            // The a and c axes carry the footprint sizes and b is unit up, which lays the map out
            // in the same orientation as the capture camera.
            Matrix34 groundPatchView = new Matrix34(Float3.FromPolar(groundAzimuth, 0, 1) * groundSize.X,
                                                    Float3.YAxis,
                                                    Float3.FromPolar(groundAzimuth + MathConstants.PiOverTwo, 0, 1) * groundSize.Y,
                                                    groundCenter);

            // The patch is raised a little above y = 0, the height of the footprint center.
            groundPatchView.d.Y = 0.008f;

            TextureUsageSet textureUsageSet0 = new TextureUsageSet();

            entry.Map.TextureOperations.EnableTransparencyFromAlpha = false;
            entry.Map.TextureOperations.EnableTextureModulation = true;
            entry.Map.TextureOperations.EnableInversion = false;
            // Border addressing with transparent black gives zero alpha outside the map. With
            // SourceAlpha blending, nothing is then drawn beyond the footprint.
            entry.Map.TextureSettings.AddressU = TextureAddress.Border;
            entry.Map.TextureSettings.AddressV = TextureAddress.Border;
            entry.Map.TextureSettings.BorderColor = new Color4(0, 0, 0, 0);
            textureUsageSet0.TransparencyMap = entry.Map;

            SpecialOutputMaterial som = new SpecialOutputMaterial();
            som.OutputType = SpecialOutputEnum.DepthOnly;
            som.BrightColor = new Color4F(shadowintensity, shadowintensity, shadowintensity, shadowintensity);

            DrawState drawState = new DrawState();
            // The patch uses a Greater depth test and never writes depth.
            drawState.DepthFunction = Compare.Greater;
            drawState.EnableAlphaTest = false;
            drawState.SourceBlend = Blend.SourceAlpha;
            drawState.DestinationBlend = Blend.InvSourceAlpha;
            drawState.BlendOperation = BlendOperation.Add;

            drawState.AlphaSourceBlend = Blend.InvDestinationAlpha;
            drawState.AlphaDestinationBlend = Blend.One;
            drawState.AlphaBlendOperation = BlendOperation.Add;

            drawState.EnableDepthWrite = false;


            drawingPass.DrawList.AddDrawable(som, toolKit.GroundFlatSquare, groundPatchView, null, textureUsageSet0, false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.BackgroundShadow);
        }

        /// <summary>
        /// Inserts this model's samples into an existing instance list so that instances sharing a
        /// sample index stay adjacent.
        /// </summary>
        void BuildSubsequentDrawableInstancesForModelProjection(IDrawableSubListEntry ds, int samples, IMeshWrapper mesh, Matrix34 matrix)
        {
            // Example: 256 existing instances with 256 samples give interleave 2, and sample i
            // goes to index 2i+1 (o0 n0 o1 n1 …). With a mirrored first model there are 512
            // instances, so interleave is 3 and the index is 3i+2. An index past the end is
            // appended.
            int interleave = ds.Drawables[0].Instancing.Instances.Count / samples + 1;

            if (useBoxes)
            {

                AxisAlignedBoundingBox box = mesh.BoundingBox;

                Matrix34 boxViewMatrix = Matrix34.Identity;

                boxViewMatrix.a.X = box.max.X - box.min.X;
                boxViewMatrix.b.Y = box.max.Y - box.min.Y;
                boxViewMatrix.c.Z = box.max.Z - box.min.Z;
                boxViewMatrix.d = box.GetCenter();

                matrix = boxViewMatrix * matrix;

                for (int i = 0; i < samples; i++)
                {
                    DrawInstanceData data = new DrawInstanceData();

                    data.AssignShaderConstant("ModelProjectionDirection", CalculateModelProjectionDirection(i));
                    data.AssignShaderConstant("ModelProjectionDepth", 1.0f - (i + 1.0f) / samples);
                    data.WorldMatrix = matrix;
                    data.OverrideMeshWrapper = mesh;

                    int index = i * interleave + interleave - 1;

                    if (index >= ds.Drawables[0].Instancing.Instances.Count)
                        ds.Drawables[0].Instancing.Instances.Add(data);
                    else
                        ds.Drawables[0].Instancing.Instances.Insert(index, data);
                }

            }
            else
            {

                for (int i = 0; i < samples; i++)
                {
                    DrawInstanceData data = new DrawInstanceData();

                    data.AssignShaderConstant("ModelProjectionDirection", CalculateModelProjectionDirection(i));
                    data.AssignShaderConstant("ModelProjectionDepth", 1.0f - (i + 1.0f) / samples);
                    data.WorldMatrix = matrix;
                    data.OverrideMeshWrapper = mesh;

                    int index = i * interleave + interleave - 1;

                    if (index >= ds.Drawables[0].Instancing.Instances.Count)
                        ds.Drawables[0].Instancing.Instances.Add(data);
                    else
                        ds.Drawables[0].Instancing.Instances.Insert(index, data);
                }

            }
        }

        /// <summary>
        /// Creates the drawable in a sub list sorted low to high and attaches one instance per
        /// sample. Under symmetry the mirrored instance follows each original directly. This
        /// grouping by sample index is the layout
        /// BuildSubsequentDrawableInstancesForModelProjection relies on. Returns without instancing
        /// if AddDrawable gives null.
        /// </summary>
        private void BuildInitialDrawableListForModelProjection(IDrawingPass drawingPass, SpecialOutputMaterial som, int samples, DrawState drawState, IMeshWrapper mesh, Matrix34 worldMatrix, bool locallit, Guid sceneGuid)
        {
            IDrawableSubListEntry ds;

            if (useBoxes)
            {
                drawState.VisibilityMode = Visibility.All;
                AxisAlignedBoundingBox box = mesh.BoundingBox;

                Matrix34 boxViewMatrix = Matrix34.Identity;

                boxViewMatrix.a.X = box.max.X - box.min.X;
                boxViewMatrix.b.Y = box.max.Y - box.min.Y;
                boxViewMatrix.c.Z = box.max.Z - box.min.Z;
                boxViewMatrix.d = box.GetCenter();

                worldMatrix = boxViewMatrix * worldMatrix;

                ds = drawingPass.DrawList.AddDrawable(som, toolKit.Box, worldMatrix, null, null, locallit, locallit ? sceneGuid : Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SortLowToHigh));

            }
            else
            {
                ds = drawingPass.DrawList.AddDrawable(som, mesh, worldMatrix, null, null, locallit, locallit ? sceneGuid : Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SortLowToHigh));
            }

            if (ds == null) return;

            ds.Drawables[0].Instancing = new DrawableInstancing();
            for (int i = 0; i < samples; i++)
            {
                DrawInstanceData data = new DrawInstanceData();

                data.AssignShaderConstant("ModelProjectionDirection", CalculateModelProjectionDirection(i));
                data.AssignShaderConstant("ModelProjectionDepth", 1.0f - (i + 1.0f) / samples);
                data.WorldMatrix = worldMatrix;
                data.OverrideMeshWrapper = mesh;

                ds.Drawables[0].Instancing.Instances.Add(data);

                if (mesh.ForceSymmetry)
                {
                    Matrix34 flipped = mesh.ForcedSymmetricPlane.BuildFlipMatrix() * worldMatrix;

                    DrawInstanceData data2 = new DrawInstanceData();

                    data2.AssignShaderConstant("ModelProjectionDirection", CalculateModelProjectionDirection(i));
                    data2.AssignShaderConstant("ModelProjectionDepth", 1.0f - (i + 1.0f) / samples);
                    data2.WorldMatrix = flipped;
                    data2.OverrideMeshWrapper = mesh;

                    ds.Drawables[0].Instancing.Instances.Add(data2);
                }
            }
        }

        /// <summary>
        /// Returns the first sub-list entry with exactly one drawable that has a
        /// SpecialOutputMaterial and non-null instancing, as
        /// BuildInitialDrawableListForModelProjection sets up. Null means no model has been added
        /// to this pass yet.
        /// </summary>
        private IDrawableSubListEntry SearchPassForProjections(IDrawingPass pass)
        {
            foreach (IDrawableSubList dsl in pass.DrawList.Lists)
            {
                foreach (IDrawableSubListEntry entry in dsl.DrawableList)
                {
                    if (entry.Drawables != null)
                    {
                        if (entry.Drawables.Count == 1)
                        {

                            if (entry.Drawables[0].Material is SpecialOutputMaterial)
                            {
                                if (entry.Drawables[0].Instancing != null)
                                {
                                    return entry;
                                }
                            }
                        }
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Sample i maps to the negated stratified hemisphere direction i. Indices above 4096 use a
        /// negated random sample around Y instead.
        /// </summary>
        private Float3 CalculateModelProjectionDirection(int i)
        {
            int real = i;

            if (real > 4096)
            {
                return -SamplingPatterns.RandomHemiSphereSample(Float3.YAxis);
            }
            else
            {
                return -SamplingPatterns.StratifiedHemisphereSequence(real);
            }
        }
    }

    /// <summary>
    /// One queued render request, keyed by MapID in RequestShadowMap's duplicate check.
    /// </summary>
    public class EnvironmentShadowRequest
    {
        public Guid MapID { get; set; }
        public OrientedBox OrientedBox { get; set; }
        public int QualityLevel { get; set; }
    }
}
