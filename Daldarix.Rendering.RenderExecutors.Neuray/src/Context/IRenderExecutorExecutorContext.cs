/*
 * Gathers everything a Neuray render run draws on: the frame renderer, factory methods for camera,
 * environment and cutting-plane mappers, one executor property per render mode (single frames,
 * turntables, animations, sky studies, camera and configuration sweeps, panoramas), output
 * composition, two animators and offline image saving. Because it extends IContext,
 * IServiceProvider and IDisposable, the same object can also be queried for services and disposed.
 */
namespace Daldarix.Rendering.RenderExecutors.Context
{
    using System;
    using Daldarix.Common.Animation.AnimationCore.Manage;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.ObjectPanarchy.Panarchy.Attributes;
    using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
    using Daldarix.Raytrace.Neuray.Mapper.Mappers;
    using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
    using Daldarix.Raytrace.Neuray.Viewer.Render;
    using Daldarix.Rendering.RenderExecutors.Executors;
    using Daldarix.Rendering.RenderExecutors.Manage;

    [global::System.Reflection.Obfuscation(Exclude=true)]
    public interface IRenderExecutorExecutorContext : IContext, IServiceProvider, IDisposable
    {
        FrameRenderer FrameRenderer { get; }

        /// <summary>
        /// Each Create method returns a new mapper, and its attribute names the concrete class tied
        /// to that method.
        /// </summary>
        [Implementation(typeof(CameraMapper))]
        ICameraMapper CreateCameraMapper();

        [Implementation(typeof(EnvironmentMapper))]
        IEnvironmentMapper CreateEnvironmentMapper();

        [Implementation(typeof(CuttingPlanesMapper))]
        ICuttingPlanesMapper CreateCutPlanesMapper();

        SingleFrameRenderingExecutor SingleFrameExecutor { get; }

        TurntableRenderingExecutor TurntableExecutor { get; }

        AnimationRenderingExecutor AnimationExecutor { get; }

		SkyStudyRenderingExecutor SkyStudyExecutor { get; }

		AllCameraRenderingExecutor AllCamerasExecutor { get; }

        AllConfigurationsRenderingExecutor AllConfigurationsExecutor { get; }

        PanoramicRenderingExecutor PanoramicExecutor { get; }

        PanoTurntableRenderingExecutor PanoTurntableExecutor { get; }

        StereoPanoramaRenderingExecutor StereoPanoramaExecutor { get; }

        OutputCompositionHandler OutputCompositionHandler { get; }

        [Implementation(typeof(RenderOutputComposer))]
        IRenderOutputComposer RenderOutputComposer { get; }

        TurntableAnimator TurntableAnimator { get; }

        SkyStudyAnimator SkyStudyAnimator { get; }

		/// <summary>
		/// The attribute ties this member to ICurrentRenderingThumbnailBuilder.
		/// </summary>
		[Provides(typeof(ICurrentRenderingThumbnailBuilder))]
		OfflineImageSaving OfflineImageSaving { get; }
    }
}
