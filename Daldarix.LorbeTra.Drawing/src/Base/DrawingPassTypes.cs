using System.Reflection;
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Drawing.Base
{
    /// <summary>
    /// Members take implicit positional values, so inserting or reordering one changes the numeric
    /// value of every later member.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum DrawingPassTypes { World, ShadowMap, EnvironmentMap, PostProcess, Overlay, Selection, SelectionEdgePass, Picking, PickingFace, PickingPosition, ModelEnvironmentShadowMap, PlanarReflectionMap, Accumulator, AccumulationDraw, Unlabelled, GeometryBakeAtlasReverseMap, GeometryBakeVisibility, GeometryBakeCompressor, Count, MouseOver, Utility, ChassisModel,
        // The names the project drawing components give these passes, and the passes they test
        // for that this engine does not make.
        Normal = World, StandardRendering = World, PrimaryColor = World, Original = World, Forward = World, SelectionOutline = Selection,
        EnvironmentMapCubeRender = EnvironmentMap, ReflectionMap = PlanarReflectionMap, ShadowMapGeneration = ShadowMap,
        ContextOverlay = ChassisModel + 1, PlasticOverlay, ShadowMapApplication, DrawScene, DrawSceneAA, DiffuseGlobalIllumination, CurlyHairDiffuseGlobalIllumination }
}
