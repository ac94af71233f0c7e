/*
 * Builds a debug pass that draws intermediate render targets as small tiles over the finished
 * frame. The targets are accumulation buffers, planar reflection, shadow and environment maps,
 * post-process maps, baked geometry maps, pick targets and selection targets. Callers register
 * entries with InsertOverlay. Each frame, GeneratePasses creates an overlay DrawingPass, and
 * BuildOverlays walks the registered entries while ShowOverlays is on. For each entry,
 * AddOverlayTo fetches the current texture from the matching storage or generator and adds a
 * screen quad or cube-map quad placed by CalculateOverlayMatrix. Each entry keeps its
 * PostProcessMaterial across frames, and the event handlers clear the material's texture
 * references when device resources go away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using System.Drawing;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.Common.Interfaces.Framework;
using IDeviceContext = Daldarix.Common.Interfaces.Framework.IDeviceContext;
using Daldarix.LorbeTra.Drawing.Events;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class OverlayPassGenerator : IOverlayPassGenerator
    {
        readonly IPassGeneration passGeneration;
        readonly IPostProcessingPassGenerator postProcessingPassGenerator;
        readonly IEnvironmentMapPassGenerator environmentMapPassGenerator;
        readonly IPickingPassGenerator pickingPassGenerator;
        readonly ISelectionPassGenerator selectionPassGenerator;
        readonly IToolKit toolKit;
        readonly IDeviceAdapterContext deviceAdapterContext;
        readonly IShadowMapStorage shadowMapStorage;
        readonly EnvironmentShadowMapStorage environmentShadowMapStorage;
        readonly GeometryBakingMapStorage geometryBakingMapStorage;
        readonly IPlanarReflectionMapStorage planarReflectionMapStorage;

        /// <summary>
        /// Registered overlays in insertion order. An entry's position in this list is its tile
        /// slot on screen, and nothing stops the same type and indices from being added twice.
        /// </summary>
        readonly List<OverlayIdentifier> overlays = new List<OverlayIdentifier>();

        /// <summary>
        /// Only the storages and generators used to look up textures are kept. deviceContext and
        /// drawTargetManager are used just to subscribe the handlers that call Flush.
        /// </summary>
        public OverlayPassGenerator(IPassGeneration passGeneration,
                                     IPostProcessingPassGenerator postProcessingPassGenerator,
                                     IEnvironmentMapPassGenerator environmentMapPassGenerator,
                                     IPickingPassGenerator pickingPassGenerator,
                                     ISelectionPassGenerator selectionPassGenerator,
                                     IToolKit toolKit,
                                     IDeviceContext deviceContext,
                                     IDeviceAdapterContext deviceAdapterContext,
                                     IDrawTargetManager drawTargetManager,
                                     IShadowMapStorage shadowMapStorage,
                                     IPlanarReflectionMapStorage planarReflectionMapStorage,
                                     EnvironmentShadowMapStorage environmentShadowMapStorage,
                                     GeometryBakingMapStorage geometryBakingMapStorage )
            {
            this.passGeneration = passGeneration;
            this.geometryBakingMapStorage = geometryBakingMapStorage;
            this.environmentShadowMapStorage = environmentShadowMapStorage;
            this.planarReflectionMapStorage = planarReflectionMapStorage;
            this.shadowMapStorage = shadowMapStorage;
            this.postProcessingPassGenerator = postProcessingPassGenerator;
            this.environmentMapPassGenerator = environmentMapPassGenerator;
            this.pickingPassGenerator = pickingPassGenerator;
            this.selectionPassGenerator = selectionPassGenerator;
            this.deviceAdapterContext = deviceAdapterContext;
            this.toolKit = toolKit;
            // These subscriptions make the materials drop their texture references when the device
            // is disposed or lost, VRAM is cleaned or a swap chain is destroyed, so no overlay
            // keeps pointing at a released resource.
            deviceContext.DeviceDisposingEvent += new EventHandler(deviceContext_DeviceDisposing);
            deviceContext.DeviceLostEvent += new EventHandler(deviceContext_DeviceLost);
            deviceContext.CleaningVram += new EventHandler<CleaningVramEventArgs>(deviceContext_CleaningVram);
            drawTargetManager.SwapChainDestroyed += new EventHandler<SwapChainChangedArgs>(drawTargetManager_SwapChainDestroyed);
            }

        /// <summary>
        /// With the list empty, BuildOverlays adds nothing, and GeneratePasses returns null from
        /// the next frame on.
        /// </summary>
        public void ClearOverlays()
            {
            overlays.Clear();
            }

        /// <summary>
        /// Passes index2 = 0, which selects the first sub-map where a type uses one, such as the
        /// opaque depth map of a non-cube shadow map or SHMap0 of a geometry bake.
        /// </summary>
        public void InsertOverlay(OverlayTypes type, int index)
            {
            InsertOverlay(type, index, 0);
            }

        /// <summary>
        /// Nothing is validated here. What index and index2 mean depends on the type, and
        /// AddOverlayTo reads them only when the frame is built.
        /// </summary>
        public void InsertOverlay(OverlayTypes type, int index, int index2)
            {
            OverlayIdentifier identifier = new OverlayIdentifier();
            identifier.index = index;
            identifier.index2 = index2;
            identifier.type = type;
            identifier.mat = new PostProcessMaterial();

            // Picks the starting filter: Copy for environment maps and UseR for everything else,
            // after which the two checks below can override it. For example, PostProcessIntensity
            // first gets UseR and ends with CopyIntensity. ShadowMap, EnvironmentMap and
            // GeometryBake entries have their filter rewritten in AddOverlayTo on every frame.
            if(type == OverlayTypes.EnvironmentMap)
                {
                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.Copy;
                }
            else
                {
                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.UseR;
                }

            if (type == OverlayTypes.PostProcessLogLuminance)
                {
                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyLogLuminance;
                }

            if (type == OverlayTypes.PostProcessIntensity)
                {
                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyIntensity;
                }

            overlays.Add(identifier);
            }

        /// <summary>
        /// Returns null rather than an empty sequence when no drawable was added: overlays are
        /// switched off, none are registered, or none had a usable texture. Callers must handle the
        /// null result.
        /// </summary>
        public IPassSequence GeneratePasses(BaseFrameContext frame)
            {
            DrawingPass overlayPass = new DrawingPass(frame, passGeneration, DrawingPassTypes.Overlay);
            overlayPass.DrawingCamera.BlockDistanceRecalculation = true;
            // Depth is cleared but color is kept, so the tiles are drawn over the frame already
            // rendered in the target.
            overlayPass.DrawingTarget.EnableClearDepth = true;
            overlayPass.DrawingTarget.EnableClearColor = false;

            // BuildOverlays does the filling, and the object count afterwards decides whether the
            // pass is returned at all.
            BuildOverlays(frame, overlayPass);

            if (overlayPass.DrawList.NumberOfTotalObjects > 0)
                {
                IPassSequence passSequence = new PassSequence();
                passSequence.Passes.Add(overlayPass);
                return passSequence;
                }
            return null;
            }

        /// <summary>
        /// Public so callers can also add the overlay tiles to a pass they own. The list index i is
        /// passed along, so an entry whose texture is missing still occupies its grid slot and
        /// leaves a gap instead of shifting later tiles.
        /// </summary>
        public void BuildOverlays(BaseFrameContext frame, DrawingPass drawingPass)
            {
            if (frame.DrawingSettings.ShowOverlays )
                {
                for (int i = 0; i < overlays.Count; ++i)
                    {
                    AddOverlayTo(drawingPass, i);
                    }
                }
            }

        void AddOverlayTo(IDrawingPass drawingPass, int index)
            {
            // A new state per call with depth testing off, so scene depth never hides a tile.
            DrawState state = new DrawState();
            state.EnableDepthTest = false;

            // The entry's material is changed in place (map and sometimes filter), and that
            // material is what the draw list receives.
            OverlayIdentifier identifier = overlays[index];

            switch (identifier.type)
                {
                // index selects the buffer: 0 is the accumulation input, 1 the front buffer, and
                // any other value the back buffer. For example, index 5 shows the back buffer.
                case OverlayTypes.AccumulationInput:
                    if (identifier.index == 0)
                        {
                        identifier.mat.PostProcessMap = drawingPass.FrameContext.DrawTargetManager.GetAccumulationInput(drawingPass.DeviceContext,
                                                        drawingPass.FrameContext.DrawControl, drawingPass.FrameContext.Resolution);
                        }
                    else if (identifier.index == 1)
                        {
                        identifier.mat.PostProcessMap = drawingPass.FrameContext.DrawTargetManager.GetAccumulationFrontBuffer(drawingPass.DeviceContext,
                                                        drawingPass.FrameContext.DrawControl, drawingPass.FrameContext.Resolution);
                        }
                    else
                        {
                        identifier.mat.PostProcessMap = drawingPass.FrameContext.DrawTargetManager.GetAccumulationBackBuffer(drawingPass.DeviceContext,
                                                        drawingPass.FrameContext.DrawControl, drawingPass.FrameContext.Resolution);
                        }

                    // Every case ends with this check: a null or unusable texture adds no
                    // drawable, which leaves that tile slot empty for this frame.
                    if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                        {
                        drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty,
                                                         Guid.Empty, state, DrawableSubListCategories.Overlay);
                        }
                    break;

                case OverlayTypes.PlanarReflectionMap:
                    // The storage lookup may return null, and then the map is cleared so the
                    // usability check below skips drawing.
                    PlanarReflectionMapEntry entry0 = planarReflectionMapStorage.GetEntryByIndex(identifier.index);
                    identifier.mat.PostProcessMap = entry0 != null ? entry0.PlanarReflectionMap : null;

                    if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                        {
                        drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty, 
                                                            Guid.Empty, state, DrawableSubListCategories.Overlay);
                        }
                    break;

                case OverlayTypes.EnvironmentShadowMap:
                    EnvironmentShadowMapEntry entry1 = environmentShadowMapStorage.GetEntryByIndex(identifier.index);
                    identifier.mat.PostProcessMap = entry1 != null ? entry1.Map : null;

                    if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                        {
                        drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty, Guid.Empty,
                                                         state, DrawableSubListCategories.Overlay);
                        }
                    break;

                case OverlayTypes.ShadowMap:
                    // For a cube-map shadow set, index2 is ignored and the whole cube is drawn
                    // with Copy on the cube-map quad. Otherwise UseR is used, and index2 values 0
                    // to 3 pick the opaque depth, edge, transparent depth or transparent color
                    // map.
                    IShadowMapSet set = shadowMapStorage.GetShadowMapByIndex(identifier.index);
                    if (set != null)
                        {
                        // The filter is assigned again on every frame because the same entry may
                        // meet a cube set one frame and a planar set another.
                        if(set.UseCubeMap)
                            {
                            identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.Copy;
                            identifier.mat.PostProcessMap = set.CubeShadowMap.CubeMap;
                            }
                        else
                            {
                            identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.UseR;

                            if (identifier.index2 == 0)
                                {
                                identifier.mat.PostProcessMap = set.NormalShadowMap.OpaqueDepthMap;
                                }
                            else if (identifier.index2 == 1)
                                {
                                identifier.mat.PostProcessMap = set.NormalShadowMap.EdgeMap;
                                }
                            else if (identifier.index2 == 2)
                                {
                                identifier.mat.PostProcessMap = set.NormalShadowMap.TransparentDepthMap;
                                }
                            else if (identifier.index2 == 3)
                                {
                                identifier.mat.PostProcessMap = set.NormalShadowMap.TransparentColorMap;
                                }
                            }

                        if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                            {
                            // The quad must match the texture kind: the cube map goes on the
                            // cube-map quad and a 2D map on the screen quad.
                            if(set.UseCubeMap)
                                {
                                drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.CubeMapQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty,
                                                             Guid.Empty, state, DrawableSubListCategories.Overlay);
                                }
                            else
                                {
                                drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty,
                                                             Guid.Empty, state, DrawableSubListCategories.Overlay);
                                }
                            }
                        }
                    break;

                // These three types share the post-process map lookup and differ only in the
                // filter chosen in InsertOverlay: UseR, CopyLogLuminance or CopyIntensity.
                case OverlayTypes.PostProcess:
                case OverlayTypes.PostProcessLogLuminance:
                case OverlayTypes.PostProcessIntensity:
                    identifier.mat.PostProcessMap = postProcessingPassGenerator.GetPostProcessMapByIndex(identifier.index);

                    if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                        {
                        drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty, Guid.Empty,
                                                         state, DrawableSubListCategories.Overlay);
                        }
                    break;

                case OverlayTypes.EnvironmentMap:
                    // index2 is passed to the generator as the map type. Type 4 is drawn flat on
                    // the screen quad with CopyIntensity, and every other type is drawn on the
                    // cube-map quad with Copy.
                    identifier.mat.PostProcessMap = environmentMapPassGenerator.GetEnvironmentMapByIndexAndType(identifier.index, identifier.index2);

                    if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                        {
                        if (identifier.index2 == 4)
                            {
                            identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyIntensity;
                            drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty,
                                                            Guid.Empty, state, DrawableSubListCategories.Overlay);
                            }
                        else
                            {
                            identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.Copy;
                            drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.CubeMapQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty,
                                                             Guid.Empty, state, DrawableSubListCategories.Overlay);
                            }
                        }
                    break;

                case OverlayTypes.GeometryBake:
                    GeometryBakingMaps gentry0 = geometryBakingMapStorage.GetEntryByIndex(identifier.index);

                    if (gentry0 != null)
                        {
                        // index2 0 shows SHMap0 through UseR, and 1 to 4 show SHMap1 to SHMap4
                        // through CopyIntensity. Any other value falls to the default branch, so
                        // index2 7 also shows SHMap0 with UseR.
                        switch (identifier.index2)
                            {
                            case 0:
                            default:
                                identifier.mat.PostProcessMap = gentry0.SHMap0;
                                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.UseR;
                            break;

                            case 1:
                                identifier.mat.PostProcessMap = gentry0.SHMap1;
                                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyIntensity;
                            break;

                            case 2:
                                identifier.mat.PostProcessMap = gentry0.SHMap2;
                                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyIntensity;
                            break;

                            case 3:
                                identifier.mat.PostProcessMap = gentry0.SHMap3;
                                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyIntensity;
                            break;

                            case 4:
                                identifier.mat.PostProcessMap = gentry0.SHMap4;
                                identifier.mat.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyIntensity;
                            break;
                            }

                        if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                            {
                            drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty,
                                                             Guid.Empty, state, DrawableSubListCategories.Overlay);
                            }
                        }
                    break;

                case OverlayTypes.PickTarget:
                    // index picks the pick target: 0 the normal one, 1 the high one and 2 the big
                    // one.
                    if (identifier.index == 0 )
                        {
                        identifier.mat.PostProcessMap = pickingPassGenerator.GetPickTarget();
                        }
                    else if( identifier.index == 1 )
                        {
                        identifier.mat.PostProcessMap = pickingPassGenerator.GetPickTargetHigh();
                        }
                    else if (identifier.index == 2)
                        {
                        identifier.mat.PostProcessMap = pickingPassGenerator.GetPickTargetBig();
                        }

                    if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                        {
                        drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty, 
                                                            Guid.Empty, state, DrawableSubListCategories.Overlay);
                        }
                    break;

                case OverlayTypes.Selection:
                    // The selection generator is asked for the render target at index, and a null
                    // result skips the tile.
                    identifier.mat.PostProcessMap= selectionPassGenerator.GetSelectionRenderTargetByIndex(identifier.index);
                    if (identifier.mat.PostProcessMap != null && identifier.mat.PostProcessMap.IsUsableTexture())
                        {
                        drawingPass.DrawList.AddDrawable(identifier.mat, toolKit.ScreenQuad, CalculateOverlayMatrix(drawingPass, index), null, null, false, Guid.Empty,
                                                            Guid.Empty, state, DrawableSubListCategories.Overlay);
                        }
                    break;
                }
            }

        /// <summary>
        /// Lays tiles out on a grid of 320-pixel cells, left to right and then top to bottom. Clip
        /// space spans 2 units across the viewport, so one cell is 640/width units. A tile's center
        /// sits half a cell (320/width units) in from the cell's edge, and its scale is 0.96 ×
        /// 320/width. Worked example for a 1280×720 viewport and index 5: 4 tiles per row, column 1
        /// and row 1. d.X = -1 + 0.25 + 0.5 = -0.25, d.Y = 1 - 0.444 - 0.889 = -0.333, a.X = 0.24
        /// and b.Y ≈ 0.427.
        /// </summary>
        static Matrix34 CalculateOverlayMatrix(IDrawingPass drawingPass, int index)
            {
            // The casts drop any fractional part of the viewport size before the per-row count is
            // worked out.
            int width = (int)drawingPass.FrameContext.Viewport.Width;
            int height = (int)drawingPass.FrameContext.Viewport.Height;
            int overlaysPerRow = width / 320;
            Matrix34 overlayMatrix = Matrix34.Identity;

            // A viewport narrower than 320 pixels gives 0 tiles per row. Forcing 1 keeps the % and
            // / below from dividing by zero and stacks all tiles in one column.
            if (overlaysPerRow == 0)
                {
                overlaysPerRow = 1;
                }

            overlayMatrix.a.X = 320.0f * 0.96f / (float)width;
            overlayMatrix.b.Y = 320.0f * 0.96f / (float)height;
            overlayMatrix.c.Z = 1.0f;
            // Uses the width for X and the height for Y so that tiles keep equal pixel sizes on
            // non-square viewports.
            overlayMatrix.d.X = -1.0f + (320.0f / (float)width) + ((640.0f / (float)width) * (index % overlaysPerRow));
            // position from top
            overlayMatrix.d.Y = 1.0f - (320.0f / (float)height) - ((640.0f/ (float)height) * (index / overlaysPerRow));

            return overlayMatrix;
            }

        /// <summary>
        /// Clears only the texture references of each material and keeps every entry and its
        /// filter. Overlays therefore come back on their own once AddOverlayTo fetches fresh maps
        /// on a later frame.
        /// </summary>
        void Flush()
            {
            foreach (OverlayIdentifier ident in overlays)
                {
                ident.mat.PostProcessAdd = null;
                ident.mat.PostProcessMap = null;
                ident.mat.PostProcessLuminance = null;
                }
            }

        /// <summary>
        /// When the device is being disposed, the overlay materials let go of textures from that
        /// device.
        /// </summary>
        void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
            {
            Flush();
            }

        /// <summary>
        /// After a device loss, the textures behind the materials can no longer be used, so the
        /// references are dropped.
        /// </summary>
        void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
            {
            Flush();
            }

        /// <summary>
        /// A VRAM cleanup may free any of the shown targets, so all overlay references are cleared
        /// instead of tracking which ones were affected.
        /// </summary>
        void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
            {
            Flush();
            }

        /// <summary>
        /// Some of the fetched targets may depend on the destroyed swap chain, so the references
        /// are cleared and fetched again on the next build.
        /// </summary>
        void drawTargetManager_SwapChainDestroyed(object sender, SwapChainChangedArgs eventArgs)
            {
            Flush();
            }
        }
    }
