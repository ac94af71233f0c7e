/*
 * Tests of the offline render executors on a standalone tree of contexts: shell, document and
 * view, built on the renderer tests' bootstrap, with mocks for services these tests do not use.
 * OpenRendererView opens the renderer mapping tests' project in a temp folder and sets a 320 by
 * 200 PNG job. It then starts the renderer on the CPU and declares options, camera, background, a
 * root group and the scene in one transaction. Finally it initializes the frame renderer and the
 * output composition. The tests ask CommonRenderingExecutor for an executor for the capture mode
 * and check the saved image, or that a panoramic turntable restores the camera. The last test
 * checks the status estimate by itself.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Rendering.RenderExecutors;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Executors;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Tests.RendererApi;
using Moq;
using Xunit;

namespace Daldarix.Tests.RenderExecutors
{
	/// <summary>
	/// The Parent attribute places this shell under the bootstrap context, which OpenRendererView
	/// promotes before creating the shell as its child.
	/// </summary>
	[Parent(typeof(IRendererTestBootstrapContext))]
	public interface IRenderExecutorTestShellContext : IRendererTestShellContext, IImageShellContext
	{
	}

	/// <summary>
	/// The document services of the offline renderer: render definition, status, command store and communication.
	/// </summary>
	public interface IRenderExecutorTestDocumentContext : IRendererTestDocumentContext, IRenderExecutorDocContext, IRenderofflineCommunicationContext
	{
	}

	public interface IRenderExecutorTestViewContext : IDataModelViewContext, IRenderExecutorExecutorContext
	{
		/// <summary>
		/// The Implementation attribute supplies FalseSystemTrayIcon wherever the view's tray icon
		/// is requested.
		/// </summary>
		[Implementation(typeof(FalseSystemTrayIcon))]
		ISystemTrayIcon SystemTrayIcon { get; }
	}

	public class RenderExecutorTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own uniquely named
		/// folder, deleted with its contents in Dispose.
		/// </summary>
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "executors-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void SingleFrame_IsRenderedThroughTheFrameRenderer_AndSavedUnderTheJobsName()
		{
			var view = OpenRendererView(out var document);
			var settings = document.RenderDefinitionProv.RenderOutputSettings;
			var executor = CommonRenderingExecutor.GetRenderingExecutor(view, settings.CaptureMode, false, false, false, false);
			var output = executor.DoRender();

			// The image goes to the output folder, inside a folder named after the job, as
			// JobName.png.
			var file = Path.Combine(folder, "out", "Showroom", "Showroom.png");
			Assert.Equal(file, Assert.Single(output).Path);
			// The frame renderer ran FrameCount times, as set in OpenRendererView.
			Assert.Equal(4, view.FrameRenderer.Iterations);
			using (var image = new Bitmap(file))
			{
				// The image matches the reference width and height set for the job.
				Assert.Equal(new Size(320, 200), image.Size);
				// The grey background in the camera's gamma, as the renderer stand-in fills the frame.
				Assert.InRange(image.GetPixel(10, 10).R, 52, 54);
			}
		}

		[Fact]
		public void PanoTurntable_PutsTheCameraBackWhereItWas_AfterTheOrbits()
		{
			var view = OpenRendererView(out var document);
			var settings = document.RenderDefinitionProv.RenderOutputSettings;
			settings.CaptureMode = RenderOutputCaptureMode.PanoramicTurntable;
			// Two images per orbit keeps the turntable short while still moving the camera.
			settings.InteractiveSettings.NumImagesPerOrbit = 2;
			var camera = document.Get<IAnimationDataProvider>().GetMappedDataModelDocumentToAnimation(view.Get<IProjectCurrents>().CurrentCamera);
			// Both matrices are read before the render so they can be compared with the values
			// afterwards.
			var position = camera.GetWorldMatrix();
			var target = camera.GetAimTargetMatrix();

			// The thumbnail of the first image needs WPF's image loading, which Mono lacks; the camera is put back either way.
			Record.Exception(() => CommonRenderingExecutor.GetRenderingExecutor(view, settings.CaptureMode, false, false, false, false).DoRender());

			Assert.Equal(position, camera.GetWorldMatrix());
			Assert.Equal(target, camera.GetAimTargetMatrix());
		}

		/// <summary>
		/// The view as the offline renderer's view initialization leaves it over the opened project: renderer
		/// started, scene declared, a 320 by 200 PNG job named Showroom.
		/// </summary>
		private IRenderExecutorTestViewContext OpenRendererView(out IRenderExecutorTestDocumentContext document)
		{
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IRendererTestBootstrapContext>().CreateChildContext<IRenderExecutorTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			// The product settings mock returns a mocked RenderingSettings, so reading it gives an
			// object rather than null.
			shell.RegisterService(Mock.Of<IRenderingProductSettings>(p => p.RenderingSettings == Mock.Of<IRenderingSettings>()));
			document = shell.CreateChildContext<IRenderExecutorTestDocumentContext>();
			// The same SceneNames object is registered as the names source and filled with the
			// camera and environment mappers inside the transaction below.
			var names = new SceneNames();
			document.RegisterService<ISceneSetupNamesSource>(names);
			var viewport = new Mock<IViewportInformation>();
			// SetupAllProperties stores the tile bounds; the SetTileBounds callback writes them
			// back, so later reads return the last bounds set. The fixed 320 by 200 size matches
			// the job's size.
			viewport.SetupAllProperties();
			viewport.Setup(v => v.CurrentPixelDimensions).Returns(new Int2(320, 200));
			viewport.Setup(v => v.CurrentSize).Returns(new Int2(320, 200));
			viewport.Setup(v => v.SetTileBounds(It.IsAny<Int2>(), It.IsAny<Int2>())).Callback<Int2, Int2>((min, max) =>
			{
				viewport.Object.TileBoundMin = min;
				viewport.Object.TileBoundMax = max;
			});
			document.RegisterService(viewport.Object);
			document.RegisterService(Mock.Of<ISlowFrameManager>());
			RendererMappingTests.OpenProject(document, folder);

			var settings = document.RenderDefinitionProv.RenderOutputSettings;
			settings.OutputSettings.OutputFolder = Path.Combine(folder, "out");
			settings.OutputSettings.JobName = "Showroom";
			settings.MediaSettings.ImageFormat = ImageOutputFormats.PNG;
			settings.SizeSettings.ReferenceWidthPixels = 320;
			settings.SizeSettings.ReferenceHeightPixels = 200;
			settings.QualitySettings.RenderingMethod = RenderingMethodEnum.Accurate;
			settings.QualitySettings.FrameCount = 4;

			var view = document.CreateChildContext<IRenderExecutorTestViewContext>();
			// Registered as the document's render executor context, so the executors run against
			// this view.
			document.ViewRenderExecutorContextProv.RenderExecutorContext = view;
			// Rendering uses the CPU only, at full load.
			shell.Get<IRendererApiManager>().InitializeRenderer(new RenderDeviceConfiguration { IsCpuEnabled = true, CpuLoad = 1f }, false, false);
			var currents = view.Get<IAnimationCurrents>();
			document.Get<IRendererDocumentManager>().Initialize(currents);
			using (var transaction = document.Get<ITransactor>().PushTransaction())
			{
				// The options are declared first because the camera and the background are mapped
				// against the options name.
				transaction.DeclareOptions(names.OptionsName, new Options());
				names.CurrentCameraMapper = view.CreateCameraMapper();
				names.CurrentCameraMapper.MapCurrentCamera("scene_camera", currents, transaction, true);
				names.CurrentEnvironmentMapper = view.CreateEnvironmentMapper();
				names.CurrentEnvironmentMapper.MapCurrentBackground("scene_camera", names.OptionsName, currents, transaction);
				var root = new Group();
				root.Attached.AddRange(document.Get<ISceneContents>().GetInstancesOf(currents.CurrentModelSet));
				root.Attached.Add(names.CurrentCameraMapper.CameraInstance);
				transaction.DeclareGroup("root", root);
				// The scene ties the options, the root group and the camera instance together; the
				// declarations take effect when the transaction is disposed.
				transaction.DeclareScene(names.SceneName, new Scene { Options = names.OptionsName, RootGroup = "root", CameraInstance = names.CurrentCameraMapper.CameraInstance });
			}

			// Initialized only after the scene exists, since both render from it.
			view.FrameRenderer.Initialize();
			view.OutputCompositionHandler.Initialize();
			return view;
		}

		[Fact]
		public void RemainingTime_BeforeAnyRenderProgress_IsZero()
		{
			var status = new OfflineRenderingStatus();
			status.UploadProgress = 0.5f;
			status.ElapsedTime = TimeSpan.FromSeconds(3);

			// Upload progress and elapsed time alone give no estimate; without render progress the
			// remaining time stays zero.
			Assert.Equal(TimeSpan.Zero, status.RemainingTimeEstimate);
		}
	}
}
