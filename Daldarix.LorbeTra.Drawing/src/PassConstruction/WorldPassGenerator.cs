/*
 * Builds the ordered pass sequences for a frame: one or more world passes, and a separate
 * manipulator pass, both filled by the frame's drawing strategy. Each world pass clears color and
 * depth before the strategy adds its content. When banding removal is enabled, the last world pass
 * also gets a fullscreen white-noise quad, faintly tinted and blended additively. The noise
 * strength comes from the global dither intensity, scaled by the strategy's post-processing
 * brightness and gamma.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.Drawing.PassConstruction;

public class WorldPassGenerator : IWorldPassGenerator
{
    private readonly IPassGeneration passGeneration;
    private readonly IGlobalDrawingSettings globalDrawingSettings;
    private readonly IToolKit toolKit;
    private readonly IDeviceAdapterContext deviceAdapterContext;
    private readonly IOverlayPassGenerator overlayPassGenerator;

    public WorldPassGenerator(IDeviceAdapterContext deviceAdapterContext, IPassGeneration passGeneration, IGlobalDrawingSettings globalDrawingSettings, IToolKit toolKit, IOverlayPassGenerator overlayPassGenerator)
    {
        this.deviceAdapterContext = deviceAdapterContext;
        this.overlayPassGenerator = overlayPassGenerator;
        this.passGeneration = passGeneration;
        this.globalDrawingSettings = globalDrawingSettings;
        this.toolKit = toolKit;
    }

    /// <summary>
    /// Passes are added in strategy index order, so index i in the sequence matches the index
    /// passed to BuildWorldPassData. A count of zero returns an empty sequence.
    /// </summary>
    public IPassSequence GeneratePasses(BaseFrameContext frame)
    {
        IPassSequence passSequence = new PassSequence();

        for (int i = 0; i < frame.DrawingStrategy.GetWorldPassCount(); i++)
        {
            DrawingPass worldPassSet = new DrawingPass(frame, passGeneration, DrawingPassTypes.World);
            // Every world pass clears both color and depth to a fixed color, so no pass draws over
            // the previous pass's output.
            worldPassSet.DrawingTarget.EnableClearColor = true;
            worldPassSet.DrawingTarget.EnableClearDepth = true;
            worldPassSet.DrawingTarget.ClearColor = new Color4(60, 60, 60, 0);

            // The strategy fills the pass only after the clear settings are set, so it can change
            // them for a given index.
            frame.DrawingStrategy.BuildWorldPassData(worldPassSet, i);

            //ensure the last drawingTarget we create has the dither output
            if (i == (frame.DrawingStrategy.GetWorldPassCount() - 1) && globalDrawingSettings.EnableBandingRemovalNoise)
            {
                // The noise is added after the strategy's content, so the quad is queued behind
                // the scene in the last pass. With three world passes, only the pass at i == 2
                // gets it.
                BuildOverlayNoiseToRemoveBanding(worldPassSet);
            }
            passSequence.Passes.Add(worldPassSet);
        }

        return passSequence;
    }

    /// <summary>
    /// Always yields exactly one pass, which clears depth but keeps the color already drawn, so
    /// manipulators draw over the scene without being hidden by its depth.
    /// </summary>
    public IPassSequence GenerateManipulatorPass(BaseFrameContext frameContext)
    {
        IPassSequence passSequence = new PassSequence();

        // Mouse-over frames get their own pass type; every other frame type uses the utility type.
        DrawingPassTypes passType = (frameContext.DrawingStrategy.FrameType == QueueFrameType.MouseOverDraw)
                                        ? DrawingPassTypes.MouseOver
                                        : DrawingPassTypes.Utility;
        DrawingPass manipulatorPassSet = new DrawingPass(frameContext, passGeneration, passType)
        {
            DrawingTarget =
            {
                EnableClearColor = false,
                EnableClearDepth = true
            }
        };

        frameContext.DrawingStrategy.BuildManipulatorPassData(manipulatorPassSet);
        passSequence.Passes.Add(manipulatorPassSet);
        return passSequence;
    }

    /// <summary>
    /// Adding some light noise to eliminate dark gradient banding
    /// </summary>
    public void BuildOverlayNoiseToRemoveBanding(DrawingPass drawingPass)
    {
        // Mirrored and side-by-side post types return before any noise is built, so those outputs
        // stay unchanged.
        PostProcessingData postData = drawingPass.FrameContext.DrawingStrategy.GetPostProcessingData();
        // Without post-processing data there is no brightness or gamma to scale the noise by, so none is added.
        if (postData == null)
        {
            return;
        }
        if (postData != null)
        {
            if (postData.PostType == PostProcessingType.MirroredHorizontal ||
                postData.PostType == PostProcessingType.MirroredVertical ||
                postData.PostType == PostProcessingType.Mirrored2X2 ||
                postData.PostType == PostProcessingType.Side_by_Side)
            {
                //do not dither these
                return;
            }
        }

        //placing this here in engine as a "very needed" renderering pass that doesn't have an exposed settings ui.
        //amount of noise was determined by physically hurting your eyes until we got an acceptable amount of noise
        float ditherIntensity = globalDrawingSettings.DitherIntensity / postData.Brightness;
        // The formula is 0.3^gamma / (256 * 0.3) * ditherIntensity. With gamma 1 it becomes 0.3 /
        // 76.8 = 1/256, one 8-bit step, times the intensity. A higher gamma shrinks it; at 2.2 it
        // is about 0.00092 times the intensity.
        float noiseToRemove = 0.3f;
        //converts one gray step into encode space while accounting for curvature
        noiseToRemove = (float)System.Math.Pow(noiseToRemove, postData.Gamma) * 1f / (256f * noiseToRemove) * ditherIntensity;

        // The same value goes in all four channels, so the tint stays neutral.
        ColorMaterial colorMtl = new ColorMaterial { Color = new Color4F(noiseToRemove, noiseToRemove, noiseToRemove, noiseToRemove) };

        // With One and InvSourceColor blending, the result is src + dst * (1 - src). The screen
        // brightens slightly but, for inputs in 0..1, never goes past 1. Depth test and write are
        // off, so the quad covers the whole target and leaves depth unchanged.
        DrawState drawState = new DrawState
        {
            EnableDepthWrite = false,
            EnableDepthTest = false,
            BlendOperation = BlendOperation.Add,
            SourceBlend = Blend.One,
            DestinationBlend = Blend.InvSourceColor
        };

        //build our noise
        TextureUsageSet removalSet = new TextureUsageSet();
        // The negative offset pushes most of the noise texture below zero before the shader, so
        // only sparse peaks add light.
        TextureOperations textureOps = new TextureOperations
        {
            // we sub so noise can spread out in shader, it looks better than brightening it up
            ColorOffset = new Float3(-1.5f, -1.5f, -1.5f)
        };

        AssetTextureWrapperUsage noiseUsage = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
        Daldarix.Common.Asset.Asset.TextureConstructionInfo textureInfo = new Daldarix.Common.Asset.Asset.TextureConstructionInfo
        {
            TextureSettings = toolKit.WhiteNoiseMapSettings,
            TextureOperations = textureOps
        };

        // The shared white noise map is wrapped with the toolkit's settings plus the offset above,
        // then bound as the diffuse map.
        noiseUsage.Initialize(toolKit.WhiteNoiseMap, textureInfo);
        removalSet.DiffuseSurfaceMap = noiseUsage;

        // The screen quad is drawn with the identity transform and empty ids, in the
        // fullscreen-noise category.
        drawingPass.DrawList.AddDrawable(colorMtl,
                                        toolKit.ScreenQuad,
                                        Matrix34.Identity,
                                        null,
                                        removalSet,
                                        false,
                                        System.Guid.Empty,
                                        System.Guid.Empty,
                                        drawState,
                                        DrawableSubListCategories.FullscreenNoise);
    }
}
