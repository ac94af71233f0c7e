/*
 * Defines the context interface through which rendering executors get the shared rendering
 * services. It extends IContext and exposes a frame renderer, an output composition handler, one
 * executor property for each rendering mode, two animators and the offline image saver. Mappers
 * are obtained through Create methods, while the other members are properties. Attributes bind the
 * mapper factories and the output composer to concrete implementation types. The offline image
 * saver is also declared as the provider of the thumbnail builder interface.
 */
using System.Reflection;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Executors;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.Drawing.Viewer.Render;

namespace Daldarix.Rendering.RenderExecutors.Context
{
	[Obfuscation( Exclude = true)]
	public interface IRenderExecutorExecutorContext : IContext
	{
		/// <summary>
		/// Per-executor context. It supplies the frame renderer, the executors, the mappers and the
		/// animators.
		/// </summary>
		FrameRenderer FrameRenderer { get; }

        OutputCompositionHandler OutputCompositionHandler { get; }

		/// <summary>
		/// One executor per rendering mode follows: single frame, turntable, animation, sky study,
		/// multi-camera, multi-configuration, multi-model-set, panoramic and panoramic turntable.
		/// </summary>
		SingleFrameRenderingExecutor SingleFrameExecutor { get; }

		TurntableRenderingExecutor TurntableExecutor { get; }

		AnimationRenderingExecutor AnimationExecutor { get; }

        SkyStudyRenderingExecutor SkyStudyExecutor { get; }

        MultiCamerasRenderingExecutor MultiCamerasExecutor { get; }

        MultiConfigurationsRenderingExecutor MultiConfigurationsExecutor { get; }

        MultiModelSetsRenderingExecutor MultiModelSetsExecutor { get; }

        PanoramicRenderingExecutor PanoramicExecutor { get; }

        PanoTurntableRenderingExecutor PanoTurntableExecutor { get; }

        /// <summary>
        /// Each call creates a new mapper instance of the named implementation type.
        /// </summary>
        [Implementation( typeof( Raytrace.RendererApi.Mapper.Mappers.CameraMapper ) )]
        ICameraMapper CreateCameraMapper();

        /// <summary>
        /// Built the same way as the camera mapper, bound to EnvironmentMapper.
        /// </summary>
        [Implementation( typeof( Raytrace.RendererApi.Mapper.Mappers.EnvironmentMapper ) )]
        IEnvironmentMapper CreateEnvironmentMapper();

        [Implementation( typeof( Raytrace.RendererApi.Mapper.Mappers.CuttingPlanesMapper ) )]
        ICuttingPlanesMapper CreateCutPlanesMapper();

        /// <summary>
        /// Unlike the mapper factories, the composer is a property, bound to the
        /// RenderOutputComposer type.
        /// </summary>
        [Implementation(typeof(RenderOutputComposer))]
        IRenderOutputComposer RenderOutputComposer { get; }

        /// <summary>
        /// The turntable and sky study modes each have a matching animator here.
        /// </summary>
        TurntableAnimator TurntableAnimator { get; }

        SkyStudyAnimator SkyStudyAnimator { get; }
        
        /// <summary>
        /// The same object also serves as the ICurrentRenderingThumbnailBuilder, so saves and
        /// thumbnails share one image state.
        /// </summary>
        [Provides(typeof(ICurrentRenderingThumbnailBuilder))]
        OfflineImageSaving OfflineImageSaving { get; }
	}
}
