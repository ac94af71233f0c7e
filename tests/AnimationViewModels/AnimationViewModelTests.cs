/*
 * Exercises the animation view models inside a full standalone context tree. InOpenDocument builds
 * the shell, document and view contexts, fills the project, sets the view's currents and then runs
 * the test body. The wizard tests pick a wizard type through the user settings, apply it, and
 * check the animations added to the models and to the current set, and how undo reverts them. The
 * keyframe editor tests add keyframed animations through the UI changer and give the editor rows
 * that point at the animations' copies. They then check how shared and differing keyframe values
 * show, and how edits are written back to every selected keyframe.
 */
using System;
using System.IO;
using System.Linq;
using Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;
using Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels.AnimationWizard;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.Animation.AnimationCore.Posers;
using Daldarix.Common.AppFramework;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Tests.Manipulate;
using Moq;
using Xunit;

namespace Daldarix.Tests.AnimationViewModels
{
	/// <summary>
	/// The manipulation test document with the keyframe creator the application's document
	/// contexts declare.
	/// </summary>
	public interface IAnimationViewModelTestDocumentContext : IManipulateTestDocumentContext
	{
		/// <summary>
		/// Bound to KeyframeCreator within this test context.
		/// </summary>
		[Implementation(typeof(KeyframeCreator))]
		IKeyframeCreator KeyframeCreator { get; }
	}

	/// <summary>
	/// A document of one world with a physical sky, the models "Coupe" and "Van" and an empty
	/// animation set "Motion", all current in the one view.
	/// </summary>
	public class AnimationViewModelTests
	{
		/// <summary>
		/// Assigned inside InOpenDocument before the test body runs, so it is null outside that
		/// call.
		/// </summary>
		private IAnimationViewModelTestDocumentContext document;
		private IManipulateTestViewContext view;
		private readonly BackgroundDataModel sky = new BackgroundDataModel { Name = "Sky", EnablePhysicalSky = true };
		private readonly ModelInstanceDataModel coupe = new ModelInstanceDataModel { Name = "Coupe" };
		private readonly ModelInstanceDataModel van = new ModelInstanceDataModel { Name = "Van" };
		/// <summary>
		/// The models and the set are fields, so each test body can reach the same instances the
		/// project holds.
		/// </summary>
		private readonly AnimationSetDataModel motion = new AnimationSetDataModel { Name = "Motion", Duration = 10 };

		private void InOpenDocument(Action test)
		{
			// The whole setup and the test body run inside one FreshThread.Run call, so the
			// contexts are built and used within that call.
			FreshThread.Run(() =>
			{
				var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IManipulateTestShellContext>();
				shell.RegisterService(Mock.Of<INotifications>());
				shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
				shell.RegisterService(Mock.Of<IMaterialFileOperator>());
				// Playback is a mock here, so no posing runs during these tests.
				shell.RegisterService(Mock.Of<IAnimationPlaybackManager>());

				var world = new WorldDataModel { Name = "World" };
				var camera = new CameraDataModel { Name = "Front" };
				world.AddCamera(camera);
				var cars = new ModelSetDataModel { Name = "Cars" };
				cars.AddModel(coupe);
				cars.AddModel(van);
				world.AddModelSet(cars);
				var scene = new SceneDataModel { Name = "Studio" };
				scene.AddBackground(sky);
				world.AddScene(scene);
				world.AddAnimationSet(motion);
				var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
				project.AddWorld(world);

				// The document is created and initialized before the view context is made from it.
				document = shell.CreateChildContext<IAnimationViewModelTestDocumentContext>();
				document.Get<IProjectDocument>().Initialize(project);
				view = document.CreateChildContext<IManipulateTestViewContext>();
				// The draw-control mock reports this view as the current one.
				document.RegisterService(Mock.Of<IDrawControlManager>(m => m.CurrentViewContext == view));
				document.RegisterService(Mock.Of<IAnimationTimelineViewModel>());
				// The currents are set on the view's IProjectCurrents, so the wizard resolved from
				// the view sees this world, set and background.
				var currents = view.Get<IProjectCurrents>();
				currents.CurrentWorld = world;
				currents.CurrentModelSet = cars;
				currents.CurrentScene = scene;
				currents.CurrentBackground = sky;
				currents.CurrentCamera = camera;
				currents.CurrentAnimationSet = motion;
				// The open viewport's controllers hold the view's animation currents before any wizard opens.
				view.Get<IAnimationCurrents>();
				test();
			});
		}

		private T Animated<T>(T documentModel) where T : class, IBaseDataModel => document.Get<IAnimationDataProvider>().GetMappedDataModelDocumentToAnimation(documentModel);

		[Fact]
		public void AnimationWizard_SunlightApply_KeysTheSkyAtStartAndEndTime_InOneUndoStep() => InOpenDocument(() =>
		{
			document.Get<IUserSettings>().AnimationWizardType = AnimationWizardType.Sunlight;
			var wizard = view.Get<AnimationWizardViewModel>();
			var sun = wizard.AnimationWizardSunlightViewModel;
			// Uses fixed times on a single start day, rather than sunrise to sunset or a whole
			// year.
			sun.IsSunriseToSunset = false;
			sun.IsAllYear = false;
			sun.DateStart = new DateTime(2024, 6, 21);
			sun.LocationTimeStart.TimeSpan = TimeSpan.FromHours(20);
			// The end hour 6 is earlier than the start hour 20.
			sun.LocationTimeEnd.TimeSpan = TimeSpan.FromHours(6);
			// Keys start at 2 s, and the end key is expected 5 s later, at 7 s.
			wizard.AnimationTimeStart = 2;

			wizard.AnimationWizardApplyButtonCommand.Execute(null);

			var animation = (IKeyframedAnimationDataModel)sky.Animations.Single();
			// The set holds exactly the sky's animation and nothing else.
			Assert.Equal(new IAnimationDataModel[] { animation }, motion.Animations);
			var keys = animation.AnimationKeyframes.OrderBy(k => k.Time).ToList();
			Assert.Equal(new[] { 2f, 7f }, keys.Select(k => k.Time));
			// An end time before the start time falls on the next day; the channels keep the time to seconds.
			Assert.Equal(new DateTime(2024, 6, 21, 20, 0, 0), keys[0].ChannelData.GetTime(default), TimeSpan.FromSeconds(2));
			Assert.Equal(new DateTime(2024, 6, 22, 6, 0, 0), keys[1].ChannelData.GetTime(default), TimeSpan.FromSeconds(2));
			// The animated copy carries the same two keys.
			Assert.Equal(2, Animated(animation).AnimationKeyframes.Count);

			// One undo removes the animation from both the sky and the set, so the apply was a
			// single undo step.
			document.Get<IUndoRedoManager>().Undo();
			Assert.Empty(sky.Animations);
			Assert.Empty(motion.Animations);
		});

		[Fact]
		public void AnimationWizard_RotationApply_TurnsEveryModelOnce_OneUndoStepEach() => InOpenDocument(() =>
		{
			document.Get<IUserSettings>().AnimationWizardType = AnimationWizardType.Rotation;
			var wizard = view.Get<AnimationWizardViewModel>();
			// Clockwise gives a negative total rotation: one full turn, −2π.
			wizard.AnimationWizardRotationViewModel.IsCounterClockwise = false;
			wizard.AnimationTimeStart = 1;

			wizard.AnimationWizardApplyButtonCommand.Execute(null);

			foreach (var model in new[] { coupe, van })
			{
				var rotation = (RotationAnimationDataModel)model.Animations.Single();
				// The name is the model's name, a space, then the localized rotation text.
				Assert.Equal($"{model.Name} {LocalizationResources.AnimationResources.AnimationResource.AW_RotationAnimation}", rotation.Name);
				Assert.Equal(1f, rotation.StartTime);
				// Started at 1 s, each rotation is expected to last 5 s.
				Assert.Equal(5f, rotation.Duration);
				Assert.Equal(-2 * Math.PI, rotation.TotalRotation, 4);
				Assert.Contains(rotation, motion.Animations);
			}

			// Each model's rotation is its own undo step. The first undo leaves one rotation in
			// the set, and the second leaves none.
			document.Get<IUndoRedoManager>().Undo();
			Assert.Single(motion.Animations);
			document.Get<IUndoRedoManager>().Undo();
			Assert.Empty(motion.Animations);
			Assert.Empty(coupe.Animations);
		});

		[Fact]
		public void KeyframeEditor_EditsTheKeyframesOfTwoAnimationsAtOnce() => InOpenDocument(() =>
		{
			// The coupe is keyed at 2 s and 6 s, and the van at 2.05 s and 4 s, so their first
			// keys fall within a tenth of a second.
			var dolly = Keyed(coupe, 2f, 6f);
			var drive = Keyed(van, 2.05f, 4f);
			var uiChanger = document.Get<IUiChanger>();
			var editor = new KeyframeEditorViewModel(uiChanger, document.Get<IAnimationDataProvider>());
			var first = Row(uiChanger, dolly, 0);
			var second = Row(uiChanger, drive, 0);

			editor.AddKeyframeToEdit(first);
			editor.AddKeyframeToEdit(second);

			// Times within a tenth of a second count as one.
			Assert.Equal(2.0, editor.FrameTime.Value, 4);
			Assert.True(editor.AllKeyframesAreChannelSetKeyframes);

			// The van key's out-tangent rule is kept before editing, so the undo check at the end
			// can compare against it.
			var ruleBefore = ((AnimationKeyframeChannelSet)drive.AnimationKeyframes.ElementAt(0).ChannelData).GetPredominantTangentRuleOut();
			// Each setter writes to every edited keyframe: both first keys move to 3 s, get an
			// in-tension of 0.5 and a flat out tangent.
			editor.FrameTime = 3;
			editor.TensionIn = 0.5f;
			editor.TangentRuleOut = AnimationKeyframeTangentRule.Flat;

			foreach (var key in new[] { dolly.AnimationKeyframes.ElementAt(0), drive.AnimationKeyframes.ElementAt(0) })
			{
				var channels = (AnimationKeyframeChannelSet)key.ChannelData;
				Assert.Equal(3f, key.Time);
				Assert.Equal(0.5f, channels.GetPredominantTensionIn());
				Assert.Equal(AnimationKeyframeTangentRule.Flat, channels.GetPredominantTangentRuleOut());
			}
			// Keys that are not being edited keep their times.
			Assert.Equal(6f, dolly.AnimationKeyframes.ElementAt(1).Time);

			// A keyframe at another time leaves the time blank and the times as they are.
			var third = Row(uiChanger, drive, 1);
			editor.AddKeyframeToEdit(third);
			Assert.Null(editor.FrameTime);
			Assert.False(editor.IsFrameTimeEditingEnabled);
			// Removing that key brings back the shared time.
			editor.RemoveKeyframeFromEdit(third);
			Assert.Equal(3.0, editor.FrameTime.Value, 4);

			// One undo reverts only the last edit, the tangent rule, which is what is compared.
			document.Get<IUndoRedoManager>().Undo();
			Assert.Equal(ruleBefore, ((AnimationKeyframeChannelSet)drive.AnimationKeyframes.ElementAt(0).ChannelData).GetPredominantTangentRuleOut());
		});

		/// <summary>
		/// Two keyframes of different tensions leave the field blank, also after one of them is
		/// changed elsewhere; entering that keyframe's tension then reaches the other one too.
		/// </summary>
		[Fact]
		public void KeyframeEditor_KeepsADifferingTensionBlankWhenOneKeyframeChanges() => InOpenDocument(() =>
		{
			var dolly = Keyed(coupe, 2f);
			var drive = Keyed(van, 2f);
			var uiChanger = document.Get<IUiChanger>();
			var editor = new KeyframeEditorViewModel(uiChanger, document.Get<IAnimationDataProvider>());
			var first = Row(uiChanger, dolly, 0);
			editor.AddKeyframeToEdit(first);
			// The coupe key gets tension 0.5 before the van key joins with its own tension, so the
			// two differ.
			editor.TensionIn = 0.5f;
			editor.AddKeyframeToEdit(Row(uiChanger, drive, 0));
			Assert.Null(editor.TensionIn);

			// The edit is made on a clone and set through the UI changer, outside the editor.
			var eased = (AnimationKeyframeChannelSet)first.AnimationKeyframeDataModel.ChannelData.Clone();
			eased.SetAllEaseIn(0.25f);
			uiChanger.ChangeProperty(first.AnimationKeyframeDataModel, "ChannelData", eased);
			// The two keys still differ after the outside edit, so the field stays blank.
			Assert.Null(editor.TensionIn);

			// Entering a tension again writes it to both keys, the van's included.
			editor.TensionIn = 0.5f;
			Assert.Equal(0.5f, ((AnimationKeyframeChannelSet)drive.AnimationKeyframes.ElementAt(0).ChannelData).GetPredominantTensionIn());
		});

		/// <summary>
		/// A keyframed animation of the model in the animation set, keyed at those times.
		/// </summary>
		private KeyframedAnimationDataModel Keyed(ModelInstanceDataModel model, params float[] times)
		{
			var animation = new KeyframedAnimationDataModel { Name = model.Name + " Move" };
			foreach (var time in times)
			{
				var channels = new AnimationKeyframeChannelSet();
				// Every key records the model's current state, so all keys of one animation hold
				// the same values and differ only in time.
				ChannelSetApplicator.ApplyDataModelToChannelSet(model, channels);
				animation.AddAnimationKeyframe(new AnimationKeyframeDataModel { Time = time, ChannelData = channels });
			}
			var uiChanger = document.Get<IUiChanger>();
			// Adding to the set and to the model in one composite command makes a single undo
			// step.
			using (uiChanger.BeginCompositeCommand())
			{
				uiChanger.AddReference(motion, "Animations", animation);
				uiChanger.AddReference(model, "Animations", animation);
			}
			return animation;
		}

		/// <summary>
		/// The timeline's row of the keyframe, on the animation copy as the timeline holds it.
		/// </summary>
		private ChannelSetKeyframeViewModel Row(IUiChanger uiChanger, KeyframedAnimationDataModel animation, int index)
		{
			// The row wraps the keyframe of the animated copy, not the document's keyframe. The
			// GUID set next ties the row to the document animation.
			var row = new ChannelSetKeyframeViewModel(uiChanger) { AnimationKeyframeDataModel = Animated(animation).AnimationKeyframes.ElementAt(index) };
			row.SetAnimationGuid(animation.Guid);
			return row;
		}
	}
}
