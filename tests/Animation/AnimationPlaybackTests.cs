/*
 * Drives a document context from the application's context graph through its animation playback
 * and checks the animated poses. The constructor chains a standalone bootstrap context, an import
 * shell and the test document context, builds a project with a keyframed camera, a turning car and
 * a still van, initializes the document with it and points the playback watcher at the animation
 * set. Tests then move the playback time and read each model's animated copy through the animation
 * data provider, while the document models keep their own values. The last tests drive a video
 * poser, a rotation poser and the spline evaluators directly. xUnit builds a new instance, and so
 * a new document, for each test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Daldarix.Common.Animation.AnimationCore;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.Animation.AnimationCore.Posers;
using Daldarix.Common.AppFramework;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Exchange.FFmpeg;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Tests.Import;
using Moq;
using Xunit;

namespace Daldarix.Tests.Animation
{
	/// <summary>
	/// An open document with its animation playback, as the application's document context joins it.
	/// </summary>
	public interface IAnimationTestDocumentContext : IDocumentBaseContext, IDataModelDocumentContext
	{
		/// <summary>
		/// The constructor asks the context for IAnimationPlaybackManager, so this member must be
		/// served under that interface, as the Provides attribute names.
		/// </summary>
		[Build(CreationRules.Always)]
		[Provides(typeof(IAnimationPlaybackManager))]
		AnimationPlaybackManager AnimationPlaybackManager { get; }

		/// <summary>
		/// Fetched by its class in the constructor and pointed at the animation set there.
		/// </summary>
		[Build(CreationRules.Always)]
		AnimationPlaybackDocumentWatcher AnimationPlaybackDocumentWatcher { get; }

		/// <summary>
		/// Posers for each animation come from this manager, with the class named by the
		/// Implementation attribute.
		/// </summary>
		[Implementation(typeof(AnimationPoserManager))]
		IAnimationPoserManager AnimationPoserManager { get; }

		[Implementation(typeof(MiscPluginManager<IFFmpegDecoder>))]
		IMiscPluginManager<IFFmpegDecoder> FFmpegDecoderManager { get; }
	}

	public class AnimationPlaybackTests
	{
		/// <summary>
		/// A fresh document for each test, built in the constructor.
		/// </summary>
		private readonly IAnimationTestDocumentContext _document;
		private readonly IAnimationPlaybackManager _playback;
		/// <summary>
		/// Holds the document's camera value; the constructor moves it only while capturing
		/// keyframes and leaves it at the origin.
		/// </summary>
		private readonly CameraDataModel _camera = new CameraDataModel { Name = "Front" };
		/// <summary>
		/// Starts 3 along x, so a turn about its own centre leaves the translation at x = 3.
		/// </summary>
		private readonly ModelInstanceDataModel _car = new ModelInstanceDataModel { Name = "Coupe", Position = Matrix34.Translation(new Float3(3, 0, 0)) };
		private readonly ModelInstanceDataModel _van = new ModelInstanceDataModel { Name = "Van" };
		/// <summary>
		/// Its 6 s duration is the playback extent, which the first test reads back as MaxTime.
		/// </summary>
		private readonly AnimationSetDataModel _set = new AnimationSetDataModel { Name = "Study", Duration = 6 };

		/// <summary>
		/// A camera keyframed from x = 0 to x = 4 over the first 2 s, a car turning once about its own
		/// centre over 4 s, both in an animation set of 6 s; a van stands still at the origin.
		/// </summary>
		public AnimationPlaybackTests()
		{
			// Shell and document are created as children so the document resolves its members
			// through the chain of parent contexts.
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IImportAppShellContext>();
			// The shell gets mocked asset and material services before the document context is
			// created, so they are in place when the document's members are built.
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			_document = shell.CreateChildContext<IAnimationTestDocumentContext>();

			// Keyframe reads the camera's current pose, so the camera is moved to x = 4 before the
			// 2 s key and put back to the origin afterwards; the animation runs from 0 to 4 while
			// the document camera stays at 0.
			var move = new KeyframedAnimationDataModel { Name = "Dolly" };
			move.AddAnimationKeyframe(Keyframe(0));
			_camera.Position = Matrix34.Translation(new Float3(4, 0, 0));
			move.AddAnimationKeyframe(Keyframe(2));
			_camera.Position = Matrix34.Identity;
			_camera.AddAnimation(move);
			var turntable = new RotationAnimationDataModel { Name = "Turntable", Duration = 4 };
			_car.AddAnimation(turntable);
			// Playback runs what the set holds, so both animations go into it as well as onto
			// their models.
			_set.AddAnimation(move);
			_set.AddAnimation(turntable);
			var world = new WorldDataModel();
			world.AddCamera(_camera);
			var modelSet = new ModelSetDataModel();
			modelSet.AddModel(_car);
			modelSet.AddModel(_van);
			world.AddModelSet(modelSet);
			world.AddAnimationSet(_set);
			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			project.AddWorld(world);
			// The project must be in the document before the watcher is set up on a set that
			// belongs to it.
			_document.Get<IProjectDocument>().Initialize(project);
			_playback = _document.Get<IAnimationPlaybackManager>();
			_document.Get<AnimationPlaybackDocumentWatcher>().InitializeOnAnimationSet(_set);
		}

		/// <summary>
		/// Snapshots every channel of _camera as it stands now at the given time, so the caller's
		/// order of position changes decides the key's values.
		/// </summary>
		private AnimationKeyframeDataModel Keyframe(float time)
		{
			var channels = new AnimationKeyframeChannelSet();
			ChannelSetApplicator.ApplyDataModelToChannelSet(_camera, channels);
			return new AnimationKeyframeDataModel { Time = time, ChannelData = channels };
		}

		/// <summary>
		/// Maps a document model to its animated copy, which is where the poses are written.
		/// </summary>
		private T Posed<T>(T documentModel) where T : class, IBaseDataModel
		{
			return _document.Get<IAnimationDataProvider>().GetMappedDataModelDocumentToAnimation(documentModel);
		}

		[Fact]
		public void PlayingTheDocument_PosesItsAnimatedCopyAtTheCurrentTime()
		{
			// 1 s is halfway between the camera's keys at 0 and 2 s, and a quarter of the car's 4
			// s turn.
			_playback.CurrentTime = 1;

			Assert.Equal(2f, Posed(_camera).Position.d.X, 3);
			// The document camera itself is not moved by playback.
			Assert.Equal(0f, _camera.Position.d.X);
			// A quarter turn about +Y keeps the car in place and turns its x axis onto the z axis.
			var car = Posed(_car).Position;
			Assert.Equal(3f, car.d.X, 3);
			Assert.Equal(0f, car.a.X, 3);
			Assert.Equal(1f, Math.Abs(car.a.Z), 3);

			// Past its last key the camera holds x = 4; past 4 s the car's turn has ended a whole
			// turn round, so its x axis points along x again.
			_playback.CurrentTime = 5;

			Assert.Equal(4f, Posed(_camera).Position.d.X, 3);
			Assert.Equal(1f, Posed(_car).Position.a.X, 3);
			Assert.Equal(6f, _playback.MaxTime);
		}

		[Fact]
		public void TurntableAddedToTheOpenDocument_TurnsTheModelWhenTheTimeMoves()
		{
			var turntable = new RotationAnimationDataModel { Name = "Van Turntable", Duration = 4 };
			var changer = _document.Get<IUndoRedoManager>();
			// Both references go in as one composite undo step, after the watcher was set up, so
			// playback must pick up the change in the open document.
			using (changer.BeginCompositeCommand())
			{
				changer.AddReference(_set, "Animations", turntable);
				changer.AddReference(_van, "Animations", turntable);
			}

			_playback.CurrentTime = 1;

			// The van stands at the origin, so a quarter turn by 1 s puts its x axis onto z.
			Assert.Equal(0f, Posed(_van).Position.a.X, 3);
			Assert.Equal(1f, Math.Abs(Posed(_van).Position.a.Z), 3);
		}

		[Fact]
		public void Playback_LoopsWithinItsExtents_AndStopsAtTheWorkspaceEnd()
		{
			_playback.IsLooping = true;
			_playback.CurrentTime = 5;
			_playback.Play();
			// From 5 s, 2 s more reaches 7 s, which wraps within the 6 s extent to 1 s, where the
			// camera is at x = 2 again.
			_playback.Update(2);

			Assert.Equal(1f, _playback.CurrentTime, 3);
			Assert.Equal(2f, Posed(_camera).Position.d.X, 3);

			_playback.WorkspaceMaxTime = 1.5f;
			_playback.WorkspaceMinTime = 0.5f;
			_playback.EnableWorkspaceTime = true;
			_playback.IsLooping = false;
			// From 1 s, 1 s more passes the 1.5 s workspace end; without looping, playback stops
			// there, and the camera at 1.5 s of its 2 s dolly stands at x = 3.
			_playback.Update(1);

			Assert.False(_playback.IsPlaying);
			Assert.Equal(1.5f, _playback.CurrentTime);
			Assert.Equal(3f, Posed(_camera).Position.d.X, 3);
		}

		[Fact]
		public void VideoPlayback_IntoAWindowTheDecoderGivesNoFramesFor_DoesNotHang()
		{
			// The video location is the test assembly, a file that exists; the decoder below is
			// mocked, so its contents are never read.
			var animated = new VideoTextureDataModel { VideoLocation = typeof(AnimationPlaybackTests).Assembly.Location, Width = 2, Height = 2, FPS = 10, Duration = 10 };
			var document = new VideoTextureDataModel { Duration = 10 };
			var firstWindow = new List<byte[]> { new byte[16] };
			var noFrames = new List<byte[]>();
			var decoder = new Mock<IFFmpegDecoder>();
			// The window from 0 s yields one frame; every later window yields none.
			decoder.Setup(d => d.GetFrames(It.IsAny<string>(), It.IsAny<int>(), 0, out firstWindow));
			decoder.Setup(d => d.GetFrames(It.IsAny<string>(), It.IsAny<int>(), It.Is<double>(t => t > 0), out noFrames));
			// The mapped data provider returns the document video for the animated one, and the
			// plugin manager reports the mocked decoder as available.
			var poser = new VideoAnimationPoser(new VideoTextureAnimationDataModel { Duration = 10 }, Mock.Of<IProjectDocumentHelpers>(),
				Mock.Of<IAnimationDataProvider>(p => p.GetMappedDataModelAnimationToDocument<IVideoTextureDataModel>(animated) == document),
				null, null, null, Mock.Of<IMiscPluginManager<IFFmpegDecoder>>(m => m.IsPluginAvailable && m.Plugin == decoder.Object));
			var playback = (AnimationPlaybackManager)_playback;
			var changer = _document.Get<IAnimationChanger>();
			// Playback is running before the poser is called.
			playback.Play();

			// The first pose decodes the window from 0 s and starts buffering the next one, which has no frames.
			var pose = new Thread(() =>
			{
				poser.CurrentPose(playback, animated, document, changer, null, 0);
				poser.CurrentPose(playback, animated, document, changer, null, 3.5f);
			}) { IsBackground = true };
			pose.Start();
			bool ended = pose.Join(5000);
			// The poser's back thread is stopped before the assertion, so it is stopped even when
			// the test fails.
			poser.AbortBackThred();

			Assert.True(ended);
		}

		[Theory]
		[InlineData(AnimationLoopingEnum.Clamp, 5f, 1f)]
		[InlineData(AnimationLoopingEnum.Loop, 5f, 0.25f)]
		[InlineData(AnimationLoopingEnum.LoopWithOffset, 5f, 1.25f)]
		[InlineData(AnimationLoopingEnum.Mirror, 5f, 0.75f)]
		public void RotationBeyondItsDuration_FollowsTheLoopMethod(AnimationLoopingEnum loop, float time, float radians)
		{
			// A total turn of 1 over 4 s, posed at 5 s, 1 s past the end: Clamp holds 1, Loop
			// restarts at 1/4 of 1 = 0.25, LoopWithOffset adds the finished turn for 1.25, and
			// Mirror runs back from 1 to 0.75.
			var poser = new RotationAnimationPoser(new RotationAnimationDataModel { Duration = 4, TotalRotation = 1, LoopMethod = loop });
			var turned = new ModelInstanceDataModel();

			poser.Pose(turned, new ModelInstanceDataModel(), _document.Get<IAnimationChanger>(), null, time);

			// Only the z entry of the rotated x axis is compared with that of the expected
			// rotation.
			Assert.Equal(Matrix34.Rotation(radians, new Float3(0, 1, 0)).a.Z, turned.Position.a.Z, 3);
		}

		[Fact]
		public void SplineEvaluators_GiveTheValuesBetweenControlPoints()
		{
			var curve = new CubicHermiteSplineEvaluator();
			// At 0.5 s the first segment is a quarter done: 3 x 0.0625 - 2 x 0.015625 = 0.15625.
			curve.AddControlPoint(0, 0, 0, 0, false);
			curve.AddControlPoint(2, 1, 0, 0, true);
			curve.AddControlPoint(4, 5, 0, 0, false);

			// Flat tangents ease in and out: 3s^2 - 2s^3 at a quarter of the segment.
			Assert.Equal(0.15625f, curve.GetValueAtTime(0.5f), 4);
			// A jump point holds its value up to the next one; the ends hold beyond the range.
			Assert.Equal(1f, curve.GetValueAtTime(3.9f));
			Assert.Equal(5f, curve.GetValueAtTime(9f));
			// A second control point at a time already used throws.
			Assert.Throws<ApplicationException>(() => curve.AddControlPoint(2, 0, 0, 0, false));

			var rotation = new CubicQuaternionSplineEvaluator();
			var quarter = new Quaternion(Matrix34.Rotation((float)Math.PI / 2, new Float3(0, 1, 0)));
			rotation.AddControlPoint(0, new Quaternion(0, 0, 0, 1), new Quaternion(0, 0, 0, 1), new Quaternion(0, 0, 0, 1), false);
			// Identity at 0 s to a quarter turn about y at 2 s, so at 1 s the value should be the
			// eighth turn built below.
			rotation.AddControlPoint(2, quarter, quarter, quarter, false);

			var half = new Quaternion(Matrix34.Rotation((float)Math.PI / 4, new Float3(0, 1, 0)));
			// Only the size of W is compared, since a quaternion and its negation are the same
			// rotation.
			Assert.Equal(Math.Abs(half.W), Math.Abs(rotation.GetValueAtTime(1).W), 4);
		}
	}
}
