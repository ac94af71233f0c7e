/*
 * Presents an environment background data model to the UI and relays edits in both directions.
 * Each setter sends its change through the changer, and HandleNodeBackgroundNodePropertyChanged
 * turns the model's notifications back into view-model notifications on the dispatcher thread.
 * Physical-sky values are edited by cloning PhysicalSkyData. The time and month sub-view-models
 * are kept in step with Time through the isLocallySettingTime guard, and the sun incline is cached
 * until location or time changes. An optional file watcher reloads the environment image after
 * disk writes settle. A lazily created HDR editor plugin can take over the texture, with viewport
 * clicks mapped to sphere coordinates that place or select its lights.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.PlugIns;
using Daldarix.Common.Project.Base;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Comparer;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Raytrace.Neuray.Viewer.Extensions;
using Daldarix.LorbeTra.Manipulate;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.LorbeTra.Manipulate.Mouse;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.UI;
using Daldarix.UI.Commands;
using Daldarix.Exchange;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using UriImageHandle = Daldarix.Common.Asset.Asset.UriImageHandle;
using Daldarix.Common.Project.Nodes;
using PathSettings = Daldarix.Common.Base.PathSettings;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
	/// <summary>
	/// Holds subscriptions on the document view model, the current project view model, the data
	/// model and its Animations collection, the first visible viewport view model and the HDR
	/// editor. NodeDeleted, the DataModel setter and Dispose remove only some of them.
	/// </summary>
	[Obfuscation(Exclude = true), SuppressMessage("ReSharper", "InconsistentNaming")]
	public class BackgroundViewModel : BaseDataModelViewModel<IBackgroundDataModel>, IBackgroundViewModel, IViewModelViewViewer, IDisposable
	{
		private const float EPSILON = 0.0001f;
		public static IBaseComparer Comparer { get; } = new ScenesComparer();
		/// <summary>
		/// Chooses how MouseClick turns a hit into a direction. The two modes are compared by
		/// reference: Environment uses the view ray, Specular reflects the view ray about the
		/// surface normal, and any other mode (Diffuse) keeps the surface normal.
		/// </summary>
		public class ClickMode
		{
			public static ClickMode Diffuse = new() { Name = "Illumination" };
			public static ClickMode Environment = new() { Name = "Rim" };
			public static ClickMode Specular = new() { Name = "Reflection" };
			/// <summary>
			/// Default is the same instance as Specular, so an unset HdrClickMode compares equal to
			/// ClickMode.Specular.
			/// </summary>
			public static ClickMode Default = Specular;

			/// <summary>
			/// Set only by the static initializers above, and returned by ToString as display text.
			/// </summary>
			public string Name { get; private set; }
			public override string ToString() => Name ?? "<undefined>";
		}

		/// <summary>
		/// Besides storing services, builds the time and month sub-view-models from the local clock
		/// and subscribes to them and to the document. The document subscription is removed again
		/// in NodeDeleted.
		/// </summary>
		public BackgroundViewModel(IUiChanger changer, ICurrentViewportContextProvider currentViewportContextProvider, IProjectPackageDataStoreProvider projectDataStoreProvider,
			IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, IUserSettings userSettings, IAnimationAssetAccessor animationAssetAccessor, IUiPositionChanger positionChanger,
			IDeveloperSettings developerSettings, IComposerProductSettings productSettings, IImageManager imageManager, IMouseActorManager mouseActorManager, DocumentViewModel documentViewModel,
			IFileDialogManager fileDialogManager, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, ILongJobManager longJobManager, IProjectDocumentHelpers projectDocumentHelpers) : base(
			changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, productSettings)
		{
			this.imageManager = imageManager;
			this.mouseActorManager = mouseActorManager;
			this.documentViewModel = documentViewModel;
			this.fileDialogManager = fileDialogManager;
			this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
			this.longJobManager = longJobManager;
			this.projectDocumentHelpers = projectDocumentHelpers;
			// This value is only a starting point: UpdateBackgroundMode and the PhysicalSkyData
			// branch of the model handler overwrite it with the model's sky time.
			locationTime = new TimeSpanViewModel(DateTime.Now.TimeOfDay);
			locationTime.PropertyChanged += OnLocationTimePropertyChanged;
			locationMonth = new DateTimeMonthViewModel(DateTime.Now.Month);
			locationMonth.PropertyChanged += OnLocationMonthPropertyChanged;
			featureSettings = productSettings.FeatureSettings;
			documentViewModel.PropertyChanged += DocumentViewModel_PropertyChanged;
			// Hooks whatever project view model exists now. Later replacements arrive through
			// DocumentViewModel_PropertyChanged.
			HookProjectViewModel();
		}

		/// <summary>
		/// Handles two document-level changes. A replaced project view model is rehooked, and a
		/// backplate change re-raises BackplateIsVisible because that getter reads the document.
		/// </summary>
		private void DocumentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(DocumentViewModel.ProjectViewModel))
			{
				HookProjectViewModel();
			}
			else if (e.PropertyName == nameof(DocumentViewModel.CurrentBackplate))
			{
				RaisePropertyChanged(nameof(BackplateIsVisible));
			}
		}

		/// <summary>
		/// Keeps at most one subscription, always on the current project view model. Returning
		/// early when nothing changed prevents a second handler on repeat calls. The old instance
		/// is detached before the new one is attached, and a null is allowed on either side.
		/// </summary>
		private void HookProjectViewModel()
		{
			if (hookedProjectViewModel == documentViewModel.ProjectViewModel)
			{
				return;
			}

			if (hookedProjectViewModel != null)
			{
				hookedProjectViewModel.PropertyChanged -= ProjectViewModel_PropertyChanged;
			}

			hookedProjectViewModel = documentViewModel.ProjectViewModel;
			if (hookedProjectViewModel != null)
			{
				hookedProjectViewModel.PropertyChanged += ProjectViewModel_PropertyChanged;
			}
		}

		/// <summary>
		/// Reading HdrEditingAvailable can create the editor through the lazy HdrEditor getter when
		/// the feature is supported. A running editor is first deactivated, which clears its state,
		/// and then stopped.
		/// </summary>
		public override void NodeDeleted()
		{
			base.NodeDeleted();
			documentViewModel.PropertyChanged -= DocumentViewModel_PropertyChanged;
			if (HdrEditingAvailable && HdrEditor.IsRunning)
			{
				HdrEditorActive = false;
				HdrEditor.IsRunning = false;
			}
		}

		/// <summary>
		/// EnableCausticSampling and EnableRefractBackplate read straight from the project view
		/// model, so its changes must be re-raised here. FloorCausticsLevel is raised as well so
		/// caustic controls refresh together.
		/// </summary>
		private void ProjectViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ProjectViewModel.EnableCausticSampling))
			{
				RaisePropertyChanged(nameof(EnableCausticSampling));
				RaisePropertyChanged(nameof(FloorCausticsLevel));
			}
			else if (e.PropertyName == nameof(ProjectViewModel.EnableRefractBackplate))
			{
				RaisePropertyChanged(nameof(EnableRefractBackplate));
			}
		}

		#region DataModel

		/// <summary>
		/// Swaps the model-change handlers from the old model to the new one, enlarges the slider
		/// maximums to fit the new values, and recomputes derived state. Example: a model with
		/// Radius 250 against the default RadiusMax 100 raises RadiusMax to 250.
		/// </summary>
		public override IBackgroundDataModel DataModel
		{
			get
			{
				return base.DataModel;
			}
			set
			{
				if (base.DataModel != null)
				{
					((INotifyPropertyChanged)base.DataModel).PropertyChanged -= HandleNodeBackgroundNodePropertyChanged;
					if (base.DataModel.Animations != null)
					{
						base.DataModel.Animations.CollectionChanged -= DataModelAnimationsCollectionChanged;
					}
				}
				// The handlers must be removed before this assignment, because afterwards
				// base.DataModel already refers to the new model.
				base.DataModel = value;
				if (base.DataModel != null)
				{
					((INotifyPropertyChanged)base.DataModel).PropertyChanged += HandleNodeBackgroundNodePropertyChanged;
					if (base.DataModel.Animations != null)
					{
						base.DataModel.Animations.CollectionChanged += DataModelAnimationsCollectionChanged;
					}

					// ensure our maximums are sized appropriately for the data model we connect to
					if (Radius > RadiusMax)
					{
						RadiusMax = Radius;
					}

					if (Height > HeightMax)
					{
						HeightMax = Height;
					}
				}

				// Recomputes state derived from the newly assigned model: the animated flag, a
				// texture refetch on the next TextureWrapper read, image or physical-sky mode, and
				// the type text in AdditionalInfo1.
				DetermineIsAnimated();
				textureWrapperNeedsUpdate = true;
				UpdateBackgroundMode();
				UpdateAdditionalInfo();
			}
		}

		#endregion

		public IFeatureSettings FeatureSettings => featureSettings;

		/// <summary>
		/// Lazy accessor. While the flag is set, every read retries UpdateTextureWrapper, and it
		/// returns the last wrapper found, which is null until the asset is available.
		/// </summary>
		private ITextureWrapper TextureWrapper
		{
			get
			{
				if (textureWrapperNeedsUpdate)
				{
					UpdateTextureWrapper();
				}

				return textureWrapper;
			}
		}

		/// <summary>
		/// Clears the refresh flag only when the asset accessor returns a wrapper. A texture whose
		/// asset has not loaded yet is therefore retried on later reads. A successful fetch raises
		/// ImagePath and ResolutionInfo, which both depend on the wrapper.
		/// </summary>
		private void UpdateTextureWrapper()
		{
			if (DataModel.Texture != null && animationAssetAccessor.GetAsset(DataModel.Texture) != null)
			{
				textureWrapper = (ITextureWrapper)animationAssetAccessor.GetAsset(DataModel.Texture);
				if (textureWrapper != null)
				{
					textureWrapperNeedsUpdate = false;
					RaisePropertyChanged(nameof(ImagePath));
					RaisePropertyChanged(nameof(ResolutionInfo));
				}
			}
		}

		/// <summary>
		/// Returns an empty string when there is no model or no texture.
		/// </summary>
		public string ImagePath
		{
			get
			{
				// VerifyAccess throws when called from a thread other than the dispatcher's. It is
				// skipped entirely when the view model has no dispatcher, and the getters and
				// setters below use the same check.
				Dispatcher?.VerifyAccess();
				return DataModel != null && DataModel.Texture != null ? DataModel.Texture.GetImagePath() : "";
			}
		}

		public int ImageWidth
		{
			get
			{
				Dispatcher?.VerifyAccess();
				// Returns 0 when no wrapper is loaded, so ResolutionInfo reads "0 x 0" until the
				// asset arrives.
				return TextureWrapper == null ? 0 : TextureWrapper.Resolution.X;
			}
		}

		public int ImageHeight
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return TextureWrapper == null ? 0 : TextureWrapper.Resolution.Y;
			}
		}

		/// <summary>
		/// Example: a 4096 by 2048 texture gives "4096 x 2048". Reading it can trigger
		/// UpdateTextureWrapper, which itself raises ResolutionInfo.
		/// </summary>
		public string ResolutionInfo => ImageWidth + " x " + ImageHeight;

		/// <summary>
		/// View-only state that UpdateBackgroundMode derives from EnablePhysicalSky. It raises a
		/// notification only on a real change.
		/// </summary>
		public BackgroundMode BackgroundMode
		{
			get { return backgroundMode; }
			set
			{
				if (backgroundMode == value)
				{
					return;
				}

				backgroundMode = value;
				RaiseThisPropertyChanged();
			}
		}

		/// <summary>
		/// showEnvironmentImagePath is written only as a side effect of reading
		/// EnvironmentImagePath. Whatever that flag says, the path is hidden while the model
		/// carries an HDR project.
		/// </summary>
		public bool ShowEnvironmentImagePath => showEnvironmentImagePath && !HdrHasProject;

		/// <summary>
		/// Returns the texture path only if the file exists on disk, otherwise an empty string.
		/// Every read updates showEnvironmentImagePath and raises ShowEnvironmentImagePath, so a
		/// binding to the path keeps the visibility binding in step.
		/// </summary>
		public string EnvironmentImagePath
		{
			get
			{
				Dispatcher?.VerifyAccess();

				if (DataModel == null || DataModel.Texture == null)
				{
					showEnvironmentImagePath = false;
					RaisePropertyChanged(nameof(ShowEnvironmentImagePath));
					return string.Empty;
				}

				string imagePath = DataModel.Texture.GetImagePath();
				if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
				{
					showEnvironmentImagePath = false;
					RaisePropertyChanged(nameof(ShowEnvironmentImagePath));
					return string.Empty;
				}

				showEnvironmentImagePath = true;
				RaisePropertyChanged(nameof(ShowEnvironmentImagePath));
				return imagePath;
			}
		}

		/// <summary>
		/// Choosing Gumdrop also sets ArcBegin to 0.5 and ArcEnd to 1, each only when it differs.
		/// These are separate changer calls, not one composite command.
		/// </summary>
		public BackgroundType BackgroundType
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.BackgroundType;
			}
			set
			{
				Dispatcher?.VerifyAccess();
				if (value == DataModel.BackgroundType) { return; }
				changer.ChangeProperty(DataModel, nameof(DataModel.BackgroundType), value);
				if (value == BackgroundType.Gumdrop)
				{
					changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ArcBegin), DataModel.ArcBegin, 0.5f);
					changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ArcEnd), DataModel.ArcEnd, 1f);
				}
			}
		}

		/// <summary>
		/// Wraps the same model field as FlipImageX further down, but skips the dispatcher check.
		/// </summary>
		public bool FlipHorizontal
		{
			get => DataModel.FlipImageX;
			set
			{
				if (value == DataModel.FlipImageX)
				{
					return;
				}

				changer.ChangeProperty(DataModel, nameof(DataModel.FlipImageX), value);
			}
		}

		/// <summary>
		/// The early return compares true or false, as 1 or 0, with the numeric BackgroundType
		/// value. Turning the ground flat sets Gumdrop with ArcBegin and ArcEnd both 0.5, unlike
		/// the BackgroundType setter which uses an end of 1, and also switches on CullBelowGround.
		/// Turning it off sets Sphere and leaves the arcs and culling as they are.
		/// </summary>
		public bool FlattenGround
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.BackgroundType == BackgroundType.Gumdrop;
			}
			set
			{
				Dispatcher?.VerifyAccess();
				if ((value ? 1 : 0) == (int)DataModel.BackgroundType) { return; }
				changer.ChangeProperty(DataModel, nameof(DataModel.BackgroundType), value ? BackgroundType.Gumdrop : BackgroundType.Sphere);
				if (value)
				{
					changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ArcBegin), DataModel.ArcBegin, 0.5f);
					changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ArcEnd), DataModel.ArcEnd, 0.5f);
					if (!CullBelowGround)
					{
						CullBelowGround = true;
					}
				}
			}
		}

		/// <summary>
		/// The getter returns false when there is no model. The setter compares against the model
		/// before its dispatcher check.
		/// </summary>
		public bool ShowGrid
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel != null && DataModel.EnableGrid;
			}

			set
			{
				if (value == DataModel.EnableGrid)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.EnableGrid), value);
			}
		}

		/// <summary>
		/// Returns black when there is no model. The comparison is done in Color4F form so the
		/// early return matches what the model stores.
		/// </summary>
		public Color BackgroundColor
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel == null ? System.Windows.Media.Colors.Black : DataModel.BackgroundColor.ToMediaColor();
			}
			set
			{
				if (value.ToColor4F() == DataModel.BackgroundColor)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.BackgroundColor), value.ToColor4F());
			}
		}

		public float Brightness
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.Brightness;
			}

			set
			{
				if (value == DataModel.Brightness)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.Brightness), value);
			}
		}

		/// <summary>
		/// The model stores the reciprocal. Example: setting 2.2 stores 1/2.2 ≈ 0.4545, and reading
		/// back gives 1/0.4545 ≈ 2.2. Setting 0 stores 1f/0, which is positive infinity in float
		/// arithmetic.
		/// </summary>
		public float Gamma
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return 1f / DataModel.GammaCorrection;
			}

			set
			{
				if (1f / value == DataModel.GammaCorrection)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.GammaCorrection), 1f / value);
			}
		}

		/// <summary>
		/// Exposed in degrees and stored as float radians. Example: 90 becomes about 1.5708. The
		/// comparison uses the same float cast, so setting the same degree value again is skipped.
		/// </summary>
		public double Rotation
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.Rotation * 180d / Math.PI;
			}

			set
			{
				if ((float)(value * Math.PI / 180) == DataModel.Rotation)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.Rotation), (float)(value * Math.PI / 180));
			}
		}

		/// <summary>
		/// Equality uses the FloatingEqual tolerance. A value above the slider maximum raises
		/// HeightMax, so the range grows and is never shrunk here.
		/// </summary>
		public float Height
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.ImageCenterHeight;
			}

			set
			{
				Dispatcher?.VerifyAccess();

				if (MathHelpers.FloatingEqual(value, DataModel.ImageCenterHeight))
				{
					return;
				}

				changer.ChangeProperty(DataModel, nameof(DataModel.ImageCenterHeight), value);
				if (value > HeightMax)
				{
					HeightMax = value;
				}
			}
		}

		/// <summary>
		/// Starting slider maximums. They only grow, through the Height, Radius and
		/// ShadowCatcherRoughness setters and the DataModel setter.
		/// </summary>
		private float heightMax = 20;
		private float radiusMax = 100;
		private float groundReflectionRoughnessMax = 0.5f;

		/// <summary>
		/// UI range only; it is not stored in the model, so it resets with each new view model.
		/// </summary>
		public float HeightMax
		{
			get { return heightMax; }
			set
			{
				if (MathHelpers.FloatingEqual(value, heightMax))
				{
					return;
				}

				heightMax = value;
				RaiseThisPropertyChanged();
			}
		}

		/// <summary>
		/// Same grow-only rule as Height. Example: setting 150 while RadiusMax is 100 raises
		/// RadiusMax to 150.
		/// </summary>
		public float Radius
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.Radius;
			}

			set
			{
				if (MathHelpers.FloatingEqual(value, DataModel.Radius))
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.Radius), value);
				if (value > RadiusMax)
				{
					RadiusMax = value;
				}
			}
		}

		public float RadiusMax
		{
			get { return radiusMax; }
			set
			{
				if (MathHelpers.FloatingEqual(value, radiusMax))
				{
					return;
				}

				radiusMax = value;
				RaiseThisPropertyChanged();
			}
		}

		/// <summary>
		/// Inverted mapping: the background counts as visible when it is not limited to the
		/// environment only.
		/// </summary>
		public override bool IsVisible
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return !DataModel.ShowInEnvironmentOnly;
			}
			set
			{
				if (!value == DataModel.ShowInEnvironmentOnly)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.ShowInEnvironmentOnly), !value);
			}
		}

		/// <summary>
		/// Lists every enum value in declaration order, built afresh on each read.
		/// </summary>
		public IEnumerable<BackgroundVisibility> AllBackgroundVisibilityTypes => Enum.GetValues(typeof(BackgroundVisibility)).Cast<BackgroundVisibility>();

		/// <summary>
		/// Two-way mapping onto IsVisible. Any value other than Environment makes the background
		/// not visible.
		/// </summary>
		public BackgroundVisibility CurrentBackgroundVisibility
		{
			get { return IsVisible ? BackgroundVisibility.Environment : BackgroundVisibility.Color; }
			set { IsVisible = (value == BackgroundVisibility.Environment); }
		}

		/// <summary>
		/// Null-safe: false when there is no document view model or no current backplate.
		/// </summary>
		public bool BackplateIsVisible => documentViewModel?.CurrentBackplate != null && documentViewModel.CurrentBackplate.IsVisible;

		public float ShadowCatcherIntensity
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.ShadowIntensity;
			}
			set
			{
				if (value == DataModel.ShadowIntensity)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.ShadowIntensity), value);
			}
		}

		public bool IsShadowCatcher
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.EnableGroundShadow;
			}
			set
			{
				if (value == DataModel.EnableGroundShadow)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.EnableGroundShadow), value);
			}
		}

		/// <summary>
		/// Constant true, so ShadowCatcherControlEnabled is the same as IsShadowCatcher.
		/// </summary>
		public bool IsShadowCatcherEnabled => true;

		public bool ShadowCatcherControlEnabled => IsShadowCatcher && IsShadowCatcherEnabled;

		/// <summary>
		/// The roughness control is enabled only when reflection is nonzero within FloatingEqual
		/// tolerance, because roughness has no effect without reflection.
		/// </summary>
		public bool ShadowCatcherRoughnessEnabled => IsShadowCatcher && IsShadowCatcherEnabled && !MathHelpers.FloatingEqual(0, ShadowCatcherReflection);

		public bool EnableReflection
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.EnableReflection;
			}
			set
			{
				if (value == DataModel.EnableReflection)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.EnableReflection), value);
			}
		}

		/// <summary>
		/// After storing Reflectivity, EnableReflection is derived from the model's Reflectivity as
		/// read back: 0.0005 turns reflection off and 0.2 turns it on. FloorCausticsLevel and the
		/// roughness enable flag are raised because both depend on reflectivity.
		/// </summary>
		public float ShadowCatcherReflection
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.Reflectivity;
			}
			set
			{
				if (value == DataModel.Reflectivity)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.Reflectivity), value);
				changer.ChangeProperty(DataModel, nameof(DataModel.EnableReflection), DataModel.Reflectivity > 0.001f);
				RaisePropertyChanged(nameof(FloorCausticsLevel));
				RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
			}
		}

		/// <summary>
		/// Uses the same grow-only maximum rule as Height, with GroundReflectionRoughnessMax as the
		/// slider range.
		/// </summary>
		public float ShadowCatcherRoughness
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.GroundReflectionRoughness;
			}
			set
			{
				Dispatcher?.VerifyAccess();

				if (MathHelpers.FloatingEqual(value, DataModel.GroundReflectionRoughness))
				{
					return;
				}

				changer.ChangeProperty(DataModel, nameof(DataModel.GroundReflectionRoughness), value);
				if (value > GroundReflectionRoughnessMax)
				{
					GroundReflectionRoughnessMax = value;
				}
			}
		}

		/// <summary>
		/// Starts at 0.5, the roughness the caustics slider drives toward at its top end.
		/// </summary>
		public float GroundReflectionRoughnessMax
		{
			get { return groundReflectionRoughnessMax; }
			set
			{
				if (MathHelpers.FloatingEqual(value, groundReflectionRoughnessMax))
				{
					return;
				}

				groundReflectionRoughnessMax = value;
				RaiseThisPropertyChanged();
			}
		}
		public bool FlipImageX
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.FlipImageX;
			}
			set
			{
				if (value == DataModel.FlipImageX)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.FlipImageX), value);
			}
		}

		/// <summary>
		/// Also switched on as a side effect of FlattenGround.
		/// </summary>
		public bool CullBelowGround
		{
			get
			{
				Dispatcher?.VerifyAccess();
				return DataModel.CullBelowGround;
			}
			set
			{
				if (value == DataModel.CullBelowGround)
				{
					return;
				}

				Dispatcher?.VerifyAccess();
				changer.ChangeProperty(DataModel, nameof(DataModel.CullBelowGround), value);
			}
		}

		/// <summary>
		/// Constant group label exposed through GroupType.
		/// </summary>
		private const string NODE_TYPE_NAME = "Environment";
		public string GroupType => NODE_TYPE_NAME;
		public bool WatchFileForChanges => watchFileForChanges;

		/// <summary>
		/// These expanded-panel flags live in user settings, so all instances share them. No change
		/// notification is raised here.
		/// </summary>
		public bool SceneTabLightStudioExpanded
		{
			get => userSettings.SceneTabLightStudioExpanded;
			set => userSettings.SceneTabLightStudioExpanded = value;
		}

		public bool SceneTabPreviewOptionsExpanded
		{
			get => userSettings.SceneTabPreviewOptionsExpanded;
			set => userSettings.SceneTabPreviewOptionsExpanded = value;
		}

		public bool SceneTabTransformExpanded
		{
			get => userSettings.SceneTabTransformExpanded;
			set => userSettings.SceneTabTransformExpanded = value;
		}

		public bool SceneTabFloorEffectsExpanded
		{
			get => userSettings.SceneTabFloorEffectsExpanded;
			set => userSettings.SceneTabFloorEffectsExpanded = value;
		}

		/// <summary>
		/// No equality check. The model's EnablePhysicalSky notification drives
		/// UpdateBackgroundMode.
		/// </summary>
		public bool EnablePhysicalSky
		{
			get => DataModel.EnablePhysicalSky;
			set => changer.ChangeProperty(DataModel, nameof(DataModel.EnablePhysicalSky), value);
		}

		/// <summary>
		/// Each sky setter clones PhysicalSkyData, changes one field and assigns the whole clone
		/// through the changer, so these setters never modify the model's current object in place.
		/// The model's PhysicalSkyData notification then re-raises every sky property in the model
		/// handler.
		/// </summary>
		public float Haze
		{
			get => DataModel.PhysicalSkyData.Haze;
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.Haze = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public float RedBlueShift
		{
			get => DataModel.PhysicalSkyData.RedBlueShift;
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.RedBlueShift = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public float Saturation
		{
			get => DataModel.PhysicalSkyData.Saturation;
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.Saturation = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public float HorizonBlur
		{
			get => DataModel.PhysicalSkyData.HorizonBlur;
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.HorizonBlur = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public float SunIntensity
		{
			get => DataModel.PhysicalSkyData.SunIntensity;
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.SunIntensity = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public float SunSize
		{
			get => DataModel.PhysicalSkyData.SunSize;
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.SunSize = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public float SunGlow
		{
			get => DataModel.PhysicalSkyData.SunGlow;
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.SunGlow = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public Color GroundColor
		{
			get => DataModel.PhysicalSkyData.GroundColor.ToMediaColor();
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.GroundColor = value.ToColor3();
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		public Color NightColor
		{
			get => DataModel.PhysicalSkyData.NightColor.ToMediaColor();
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.NightColor = value.ToColor3();
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
			}
		}

		/// <summary>
		/// Shown in degrees and stored in radians. A location change invalidates the cached sun
		/// incline so it is recomputed on the next read.
		/// </summary>
		public float Latitude
		{
			get => DataModel.PhysicalSkyData.Latitude.RadiansToDegrees();
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.Latitude = value.DegreesToRadians();
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
				isSunInclineValid = false;
				RaiseThisPropertyChanged();
				RaisePropertyChanged(nameof(SunIncline));
			}
		}

		/// <summary>
		/// Same as Latitude, except that the change and the notifications sit inside a composite
		/// command scope.
		/// </summary>
		public float Longitude
		{
			get => DataModel.PhysicalSkyData.Longitude.RadiansToDegrees();
			set
			{
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.Longitude = value.DegreesToRadians();
				using (changer.BeginCompositeCommand())
				{
					changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
					isSunInclineValid = false;
					RaiseThisPropertyChanged();
					RaisePropertyChanged(nameof(SunIncline));
				}
			}
		}

		/// <summary>
		/// DateTime.Compare looks only at ticks, so an identical instant is skipped. A change
		/// invalidates the sun incline and refreshes the time editor's binding.
		/// </summary>
		public DateTime Time
		{
			get => DataModel.PhysicalSkyData.Time;
			set
			{
				if (DateTime.Compare(DataModel.PhysicalSkyData.Time, value) == 0)
				{
					return;
				}

				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				physicalSky.Time = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
				isSunInclineValid = false;
				RaiseThisPropertyChanged();
				RaisePropertyChanged(nameof(LocationTime));
				RaisePropertyChanged(nameof(SunIncline));
			}
		}

		/// <summary>
		/// Computes the incline lazily and caches it until Latitude, Longitude or Time marks it
		/// invalid.
		/// </summary>
		public double SunIncline
		{
			get
			{
				if (!isSunInclineValid)
				{
					// The UTC offset comes from the machine's time zone, evaluated at the sky
					// time, not from the sky location.
					var sunVector = SunAngleCalculator.CalculateSunVector(DataModel.PhysicalSkyData.Longitude, DataModel.PhysicalSkyData.Latitude, TimeZone.CurrentTimeZone.GetUtcOffset(Time), Time);
					sunIncline = SunAngleCalculator.CalculateSunIncline(sunVector);
					isSunInclineValid = true;
				}

				return sunIncline;
			}
			// Changes under 0.0001 are ignored. Otherwise it solves for the time of day that gives
			// this incline and stores it. LocationTime is updated under isLocallySettingTime so
			// OnLocationTimePropertyChanged does not write Time again. The cache is then marked
			// valid with the requested value rather than recomputed.
			set
			{
				if (Math.Abs(sunIncline - value) < 0.0001f)
				{
					return;
				}

				sunIncline = value;
				var physicalSky = (EnvironmentPhysicalSkyData)DataModel.PhysicalSkyData.Clone();
				var computedTime = SunAngleCalculator.CalculateTimeFromIncline(physicalSky.Longitude, physicalSky.Latitude, TimeZone.CurrentTimeZone, Time, sunIncline);
				physicalSky.Time = computedTime;
				changer.ChangeProperty(DataModel, nameof(DataModel.PhysicalSkyData), physicalSky);
				isLocallySettingTime = true;
				LocationTime.Hours = computedTime.Hour;
				LocationTime.Minutes = computedTime.Minute;
				isLocallySettingTime = false;

				isSunInclineValid = true;
				RaisePropertyChanged(nameof(Time));
				RaisePropertyChanged(nameof(LocationTime));
				RaiseThisPropertyChanged();
			}
		}

		public TimeSpanViewModel LocationTime => locationTime;

		public DateTimeMonthViewModel LocationMonth => locationMonth;

		/// <summary>
		/// One list shared by all instances, in calendar order.
		/// </summary>
		private static readonly IEnumerable<Month> monthList = new List<Month>
		{
			Month.January,
			Month.February,
			Month.March,
			Month.April,
			Month.May,
			Month.June,
			Month.July,
			Month.August,
			Month.September,
			Month.October,
			Month.November,
			Month.December
		};
		public IEnumerable<Month> Months => monthList;

		/// <summary>
		/// Finds the visible viewport's view model on first use and subscribes once. With no
		/// visible viewport it returns false and tries again on the next read. It is true only when
		/// the display method is Render.
		/// </summary>
		public bool IsRaytraceEnabled
		{
			get
			{
				if (viewportViewModel == null)
				{
					IContext viewContext = currentViewportContextProvider.FindVisibleViewportViewContext();
					if (viewContext == null)
					{
						return false;
					}

					viewportViewModel = viewContext.Get<ViewportViewModel>();
					viewportViewModel.PropertyChanged += OnViewportViewModelPropertyChanged;
				}

				return viewportViewModel.DisplayMethod == DisplayMethodEnum.Render;
			}
		}

		public bool SceneTabLocationSettingsExpanded
		{
			get => userSettings.SceneTabLocationSettingsExpanded;
			set => userSettings.SceneTabLocationSettingsExpanded = value;
		}

		public bool SceneTabToneMappingExpanded
		{
			get => userSettings.SceneTabToneMappingExpanded;
			set => userSettings.SceneTabToneMappingExpanded = value;
		}

		/// <summary>
		/// Persisted in user settings like the panel flags above.
		/// </summary>
		public BackgroundTabTabItem CurrentBackgroundTabTabItem
		{
			get => userSettings.SelectedBackgroundTabTabItem;
			set => userSettings.SelectedBackgroundTabTabItem = value;
		}

		public bool IsAFolder => false;

		/// <summary>
		/// Model notifications can arrive from other threads. They are re-posted with BeginInvoke,
		/// so the matching view-model notifications run later on the UI thread. Each model property
		/// name is then mapped to the view-model properties derived from it, and names not listed
		/// are ignored.
		/// </summary>
		private void HandleNodeBackgroundNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new PropertyChangedDelegate(HandleNodeBackgroundNodePropertyChanged), sender, e);
				return;
			}

			// The type change is also shown in AdditionalInfo1.
			if (e.PropertyName == nameof(DataModel.BackgroundType))
			{
				RaisePropertyChanged(nameof(BackgroundType));
				RaisePropertyChanged(nameof(FlattenGround));
				UpdateAdditionalInfo();
			}
			else if (e.PropertyName == nameof(DataModel.GammaCorrection))
			{
				RaisePropertyChanged(nameof(Gamma));
			}
			else if (e.PropertyName == nameof(DataModel.ImageCenterHeight))
			{
				RaisePropertyChanged(nameof(Height));
			}
			else if (e.PropertyName == nameof(DataModel.ShowInEnvironmentOnly))
			{
				RaisePropertyChanged(nameof(IsVisible));
				RaisePropertyChanged(nameof(CurrentBackgroundVisibility));
			}
			else if (e.PropertyName == nameof(DataModel.Texture))
			{
				// Forces a refetch of the wrapper for the new texture and rechecks whether file
				// watching is allowed.
				textureWrapperNeedsUpdate = true;
				UpdateTextureWrapper();
				RaisePropertyChanged(nameof(EnvironmentImagePath));
				watchFileForChangesCommand?.Invalidate();
			}
			else if (e.PropertyName == nameof(DataModel.EnablePhysicalSky))
			{
				UpdateBackgroundMode();
			}
			else if (e.PropertyName == nameof(DataModel.FlipImageX))
			{
				RaisePropertyChanged(nameof(FlipHorizontal));
			}
			else if (e.PropertyName == nameof(DataModel.EnableGroundShadow))
			{
				RaisePropertyChanged(nameof(IsShadowCatcher));
				RaisePropertyChanged(nameof(IsShadowCatcherEnabled));
				RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
				RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
			}
			else if (e.PropertyName == nameof(DataModel.ShadowIntensity))
			{
				RaisePropertyChanged(nameof(ShadowCatcherIntensity));
				RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
			}
			else if (e.PropertyName == nameof(DataModel.Reflectivity))
			{
				RaisePropertyChanged(nameof(ShadowCatcherReflection));
				RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
				RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
				RaisePropertyChanged(nameof(FloorCausticsLevel));
			}
			else if (e.PropertyName == nameof(DataModel.GroundReflectionRoughness))
			{
				RaisePropertyChanged(nameof(ShadowCatcherRoughness));
				RaisePropertyChanged(nameof(FloorCausticsLevel));
			}
			else if (e.PropertyName == nameof(DataModel.HdrlsProjectData))
			{
				// Clearing the HDR project also deactivates the editor.
				if (!HdrHasProject)
				{
					HdrEditorActive = false;
				}
				RaisePropertyChanged(nameof(HdrHasProject));
			}
			else if (e.PropertyName == nameof(DataModel.PhysicalSkyData))
			{
				// These writes are not guarded by isLocallySettingTime, so the sub-view-model
				// handlers run. They rebuild Time from the same month, day, hour and minute with
				// the existing seconds, which equals the current Time, so the Time setter returns
				// without a change.
				LocationMonth.Month = (Month)Time.Month;
				LocationTime.TimeSpan = new TimeSpan(Time.Hour, Time.Minute, 0);
				RaisePropertyChanged(nameof(Haze));
				RaisePropertyChanged(nameof(RedBlueShift));
				RaisePropertyChanged(nameof(Saturation));
				RaisePropertyChanged(nameof(HorizonBlur));
				RaisePropertyChanged(nameof(SunIntensity));
				RaisePropertyChanged(nameof(SunSize));
				RaisePropertyChanged(nameof(SunGlow));
				RaisePropertyChanged(nameof(GroundColor));
				RaisePropertyChanged(nameof(NightColor));
				RaisePropertyChanged(nameof(Latitude));
				RaisePropertyChanged(nameof(Longitude));
			}
			else if (e.PropertyName == nameof(DataModel.EnableGrid))
			{
				RaisePropertyChanged(nameof(ShowGrid));
			}
			else if (e.PropertyName.Equals(nameof(DataModel.CausticSamplingEnabled)))
			{
				// Mirrors a model-side caustic setting, for example one restored by undo, into the
				// project view model.
				ProjectsViewModel.EnableCausticSampling = DataModel.CausticSamplingEnabled;
			}
		}

		/// <summary>
		/// Keeps the date and the seconds and replaces hours and minutes. Example: a Time of
		/// 10:15:30 with the editor set to 14:05 gives 14:05:30 on the same day.
		/// </summary>
		private void OnLocationTimePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (isLocallySettingTime)
			{
				return;
			}

			Time = new DateTime(Time.Year, Time.Month, Time.Day, locationTime.Hours, locationTime.Minutes, Time.Second);
		}

		/// <summary>
		/// Clamps the day to the target month's length. Example: day 31 moved to a 30-day month
		/// becomes 30, and moved to February in a non-leap year becomes 28.
		/// </summary>
		private void OnLocationMonthPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (isLocallySettingTime)
			{
				return;
			}

			int month = (int)locationMonth.Month;
			int day = Math.Min(Time.Day, DateTime.DaysInMonth(Time.Year, month));
			Time = new DateTime(Time.Year, month, day, locationTime.Hours, locationTime.Minutes, Time.Second);
		}

		/// <summary>
		/// Listens for EnableRaytracer and re-raises IsRaytraceEnabled.
		/// </summary>
		private void OnViewportViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ViewportViewModel.EnableRaytracer))
			{
				RaisePropertyChanged(nameof(IsRaytraceEnabled));
			}
		}

		/// <summary>
		/// When the model has an HDR project, the load button starts the HDR editor instead.
		/// Otherwise a relay command is created once and passed its parameter as a string; a
		/// non-string parameter becomes null, which opens the file dialog.
		/// </summary>
		public ICommand LoadCommand
		{
			get
			{
				if (HdrHasProject) { return HdrStartCommand; }
				return loadCommand ?? (loadCommand = new RelayCommand((param) => { LoadEnvironment(param as string); }));
			}
		}

		private RelayCommand loadCommand;

		private IContext ViewContext => currentViewportContextProvider.FindVisibleViewportViewContext();

		/// <summary>
		/// Falls back to a DummyProgressManager when no viewport is visible, so callers always get
		/// a manager.
		/// </summary>
		private IProgressManager ProgressManager
		{
			get
			{
				var viewContext = ViewContext;
				if (viewContext == null)
				{
					return new DummyProgressManager();
				}

				return viewContext.Get<IProgressManager>();
			}
		}

		/// <summary>
		/// Does nothing without a visible viewport or environment manager. A null file opens a
		/// dialog, whose returned path is then used. An existing watcher is pointed at the new
		/// file, with events turned off while Path and Filter change.
		/// </summary>
		public void LoadEnvironment(string file)
		{
			IContext execContext = currentViewportContextProvider.FindVisibleViewportViewContext();
			if (execContext == null)
			{
				return;
			}

			var environmentManager = execContext.Get<IEnvironmentManager>();
			if (environmentManager == null)
			{
				return;
			}

			if (file != null)
			{
				environmentManager.LoadEnvironment(file, DataModel);
			}
			else
			{
				file = environmentManager.LoadEnvironmentWithDialog(DataModel);
			}

			if (fileSystemWatcher != null && !string.IsNullOrEmpty(file))
			{
				fileSystemWatcher.EnableRaisingEvents = false;
				fileSystemWatcher.Path = Path.GetDirectoryName(file);
				fileSystemWatcher.Filter = Path.GetFileName(file);
				fileSystemWatcher.EnableRaisingEvents = true;
			}
		}

		public ICommand SetTimeToNowCommand
		{
			get
			{
				if (setTimeToNowCommand == null)
				{
					setTimeToNowCommand = new RelayCommand((param) => SetTimeToNow());
				}

				return setTimeToNowCommand;
			}
		}
		private RelayCommand setTimeToNowCommand;

		/// <summary>
		/// Writes hours and minutes under the guard so the time editor's handler stays quiet, then
		/// sets Time once, keeping the date and the seconds.
		/// </summary>
		private void SetTimeToNow()
		{
			var now = DateTime.Now;
			
			isLocallySettingTime = true;
			LocationTime.Hours = now.TimeOfDay.Hours;
			LocationTime.Minutes = now.TimeOfDay.Minutes;
			Time = new DateTime(Time.Year, Time.Month, Time.Day, locationTime.Hours, locationTime.Minutes, Time.Second);
			isLocallySettingTime = false;
		}

		/// <summary>
		/// DelegateCommand whose availability is rechecked through Invalidate when the texture or
		/// background mode changes.
		/// </summary>
		public ICommand WatchFileForChangesCommand
		{
			get
			{
				if (watchFileForChangesCommand == null)
				{
					watchFileForChangesCommand = new DelegateCommand(WatchFileForChangesHandler, CanWatchFileForChangesHandler);
				}

				return watchFileForChangesCommand;
			}
		}
		private DelegateCommand watchFileForChangesCommand;

		/// <summary>
		/// Watching is possible only in image mode, with a texture whose handle is a UriImageHandle
		/// that points to an existing local file.
		/// </summary>
		private bool CanWatchFileForChangesHandler()
		{
			if (DataModel == null || DataModel.EnablePhysicalSky || DataModel.Texture == null)
			{
				return false;
			}

			if (!(DataModel.Texture.AssetHandle is UriImageHandle handle))
			{
				return false;
			}

			if (handle.Uri == null || string.IsNullOrEmpty(handle.Uri.LocalPath))
			{
				return false;
			}

			return File.Exists(handle.Uri.LocalPath);
		}

		/// <summary>
		/// Toggles watching. Turning it on repeats the CanExecute checks, replaces any previous
		/// watcher and watches the file's directory filtered to its name for name, attribute, size
		/// and last-write changes. All three events go to one handler. fullFilePath records the
		/// file that ExecuteReloadEnvironment later probes.
		/// </summary>
		private void WatchFileForChangesHandler()
		{
			watchFileForChanges = !watchFileForChanges;
			if (!watchFileForChanges)
			{
				DestroyFileSystemWatcher();
			}
			else
			{
				if (DataModel == null || DataModel.EnablePhysicalSky || DataModel.Texture == null)
				{
					return;
				}

				if (!(DataModel.Texture.AssetHandle is UriImageHandle handle))
				{
					return;
				}

				if (handle.Uri == null || string.IsNullOrEmpty(handle.Uri.LocalPath) || !File.Exists(handle.Uri.LocalPath))
				{
					return;
				}

				if (fileSystemWatcher != null)
				{
					DestroyFileSystemWatcher();
				}

				fullFilePath = handle.Uri.LocalPath;
				var dirname = Path.GetDirectoryName(fullFilePath);
				// GetDirectoryName returns null for a root path, which cannot serve as a watch
				// directory.
				if (dirname == null) { return; }
				var filter = Path.GetFileName(handle.Uri.LocalPath);
				fileSystemWatcher = new FileSystemWatcher(dirname)
				{
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite,
					Filter = filter
				};

				fileSystemWatcher.Created += OnFileSystemWatcherFileChanged;
				fileSystemWatcher.Changed += OnFileSystemWatcherFileChanged;
				fileSystemWatcher.Renamed += OnFileSystemWatcherFileChanged;
				fileSystemWatcher.EnableRaisingEvents = true;
			}

			RaisePropertyChanged(nameof(WatchFileForChanges));
		}

		/// <summary>
		/// Shows the background type name as the node's extra text.
		/// </summary>
		private void UpdateAdditionalInfo()
		{
			AdditionalInfo1 = BackgroundType.ToString();
		}

		/// <summary>
		/// Physical-sky mode turns file watching off, since it has no image file, and loads the sky
		/// time into the time editor under the guard. Both modes recheck the watch command.
		/// </summary>
		private void UpdateBackgroundMode()
		{
			if (DataModel.EnablePhysicalSky)
			{
				BackgroundMode = BackgroundMode.PhysicalSkyMode;
				isLocallySettingTime = true;
				LocationTime.Hours = DataModel.PhysicalSkyData.Time.TimeOfDay.Hours;
				LocationTime.Minutes = DataModel.PhysicalSkyData.Time.TimeOfDay.Minutes;
				isLocallySettingTime = false;
				if (watchFileForChanges)
				{
					DestroyFileSystemWatcher();
				}

				watchFileForChanges = false;
				RaisePropertyChanged(nameof(WatchFileForChanges));
			}
			else
			{
				BackgroundMode = BackgroundMode.ImageMode;
			}

			watchFileForChangesCommand?.Invalidate();
		}

		/// <summary>
		/// FileSystemWatcher raises events on thread-pool threads. A rename moves the texture's
		/// Uri, fullFilePath and the watch filter to the new name so watching follows the file.
		/// Every accepted event restarts a one-shot timer of FILE_WATCHER_DELAY. Example: five
		/// Changed events 200 ms apart give a single reload about one second after the last.
		/// </summary>
		private void OnFileSystemWatcherFileChanged(object sender, FileSystemEventArgs e)
		{
			bool processedEvent = false;
			if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
			{
				processedEvent = true;
			}
			else if (e.ChangeType == WatcherChangeTypes.Renamed)
			{
				// rename event should update our texture path to the new path/filename
				if (DataModel?.Texture?.AssetHandle is UriImageHandle handle)
				{
					handle.Uri = new Uri(e.FullPath);
					fullFilePath = e.FullPath;
					var watcher = fileSystemWatcher;
					if (watcher != null)
					{
						watcher.Filter = e.Name;
					}
					RaisePropertyChanged(nameof(EnvironmentImagePath));
				}

				processedEvent = true;
			}

			if (processedEvent)
			{
				// we don't want to constantly reload the environment, so we wait until file events stop coming for a configured amount of time
				lock (fileWatcherLock)
				{
					if (fileWatcherTimer == null)
					{
						fileWatcherTimer = new Timer(ExecuteReloadEnvironment, null, FILE_WATCHER_DELAY, Timeout.Infinite);
					}
					else
					{
						fileWatcherTimer.Change(FILE_WATCHER_DELAY, Timeout.Infinite);
					}
				}
			}
		}

		/// <summary>
		/// Timer callback on a thread-pool thread. It first tries to open the file for reading. If
		/// that fails, a new timer retries after the same delay and nothing reloads. If it
		/// succeeds, the reload command is posted to the UI thread, and the timer is disposed and
		/// cleared under the lock so the next file event creates a fresh one.
		/// </summary>
		private void ExecuteReloadEnvironment(object state)
		{
			FileStream stream = null;
			var shouldReloadEnvironment = true;
			try
			{
				// attempt to open the file to ensure it is ready for reading
				stream = File.Open(fullFilePath, FileMode.Open, FileAccess.Read);
			}
			catch(Exception)
			{
				// failed to open the file, so the transfer likely isn't complete, re-set our timer and await the next event
				lock (fileWatcherLock)
				{
					fileWatcherTimer = new Timer(ExecuteReloadEnvironment, null, FILE_WATCHER_DELAY, Timeout.Infinite);
				}

				shouldReloadEnvironment = false;
			}
			finally
			{
				// ensure our stream is disposed if created
				stream?.Dispose();
			}

			if (!shouldReloadEnvironment)
			{
				return;
			}

			// Without a dispatcher the reload command runs directly on this timer thread.
			if (Dispatcher != null)
			{
				Action action = () =>
				{
					Daldarix.UI.Commands.EnvironmentCommands.ReloadEnvironmentFromDisk.Execute(this, Application.Current.MainWindow);
				};
				Dispatcher.BeginInvoke(action);
			}
			else
			{
				Daldarix.UI.Commands.EnvironmentCommands.ReloadEnvironmentFromDisk.Execute(this, Application.Current.MainWindow);
			}

			lock (fileWatcherLock)
			{
				fileWatcherTimer.Dispose();
				fileWatcherTimer = null;
			}
		}

		/// <summary>
		/// Can be called repeatedly. Handlers are removed before disposal so no event reaches this
		/// view model afterwards. The debounce timer is left untouched.
		/// </summary>
		private void DestroyFileSystemWatcher()
		{
			if (fileSystemWatcher != null)
			{
				fileSystemWatcher.Created -= OnFileSystemWatcherFileChanged;
				fileSystemWatcher.Changed -= OnFileSystemWatcherFileChanged;
				fileSystemWatcher.Renamed -= OnFileSystemWatcherFileChanged;
				fileSystemWatcher.Dispose();
				fileSystemWatcher = null;
			}
		}

		/// <summary>
		/// Guards fileWatcherTimer between watcher-event threads and timer callbacks.
		/// </summary>
		readonly object fileWatcherLock = new object();
		const int FILE_WATCHER_DELAY = 1000; // in milliseconds, time to wait for file I/O events to stop before we reload the environment

		private readonly TimeSpanViewModel locationTime;
		private readonly DateTimeMonthViewModel locationMonth;
		private readonly IFeatureSettings featureSettings;
		private readonly IImageManager imageManager;
		private readonly IMouseActorManager mouseActorManager;
		private readonly DocumentViewModel documentViewModel;
		private readonly IFileDialogManager fileDialogManager;
		private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
		private readonly ILongJobManager longJobManager;
		private readonly IProjectDocumentHelpers projectDocumentHelpers;

		/// <summary>
		/// The project view model that currently has ProjectViewModel_PropertyChanged attached,
		/// kept so it can be detached when replaced.
		/// </summary>
		private ProjectViewModel hookedProjectViewModel;
		private ViewportViewModel viewportViewModel;
		private BackgroundMode backgroundMode = BackgroundMode.ImageMode;
		/// <summary>
		/// While true, the time and month editor handlers do not write Time back, which prevents
		/// feedback loops when code updates those editors.
		/// </summary>
		private bool isLocallySettingTime;
		/// <summary>
		/// Cache for SunIncline, invalidated by Latitude, Longitude and Time.
		/// </summary>
		private bool isSunInclineValid;
		private double sunIncline;
		private bool watchFileForChanges = false;
		private FileSystemWatcher fileSystemWatcher = null;
		private Timer fileWatcherTimer;

		/// <summary>
		/// Set when the texture changes. Cleared only once UpdateTextureWrapper obtains a wrapper.
		/// </summary>
		private bool textureWrapperNeedsUpdate;
		private ITextureWrapper textureWrapper;
		private bool showEnvironmentImagePath;

		private string fullFilePath = null;

		private bool disposed;

		/// <summary>
		/// Runs Dispose(false), which releases nothing managed and only marks the instance
		/// disposed.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose JIC")]
		~BackgroundViewModel()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs once. Managed cleanup removes the file watcher and unhooks and disposes the HDR
		/// editor.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed) return;
			if (disposing)
			{
				DestroyFileSystemWatcher();
				if (_hdrEditor != null)
				{
					_hdrEditor.Event -= HdrEditorOnEvent;
					_hdrEditor.Dispose();
					_hdrEditor = null;
				}
			}
			disposed = true;
		}

		/// <summary>
		/// Set by HdrEditorOnEvent: false when an editor update came with a non-empty state, true
		/// when it came with none.
		/// </summary>
		public bool HdrTouchedByUnlicensedHdrls { get; private set; }

		/// <summary>
		/// The plugin loader may return null, and creation is retried on every read while it does.
		/// The event handler is attached once for each created instance.
		/// </summary>
		public IHdrEditor HdrEditor
		{
			get
			{
				if (_hdrEditor == null)
				{
					_hdrEditor = HDREditorPluginLoader.CreateHdrEditor();
					if (_hdrEditor != null)
					{
						_hdrEditor.Event += HdrEditorOnEvent;
					}
				}
				return _hdrEditor;
			}
		}

		public bool HdrHasProject => DataModel.HdrlsProjectData != null;

		/// <summary>
		/// The feature flag is checked first, so with &amp;&amp; the editor is only created when
		/// the product supports it.
		/// </summary>
		public bool HdrEditingAvailable => FeatureSettings.SupportsHdrLightStudioIntegration && HdrEditor != null;

		public bool HdrEditor_IsModified => HdrEditingAvailable && HdrEditor.IsModified;

		public bool HdrEditor_IsLicensed => HdrEditor != null && HdrEditor.IsLicensed;

		public bool HdrEditor_IsRunning => HdrEditor != null && HdrEditor.IsRunning;

		/// <summary>
		/// Writes an image the HDR editor can open. An HDR image in a format other than ARGB8 is
		/// converted to ARGB8 first. The extension then follows the resulting format: .hdr if it is
		/// still HDR, otherwise .png. The file name is a new GUID in the TempViz folder. A missing
		/// manager or image, a failed conversion or a failed save is logged and returns null.
		/// </summary>
		private string SaveToCompatibleTempFile(Image image)
		{
			if (imageManager != null && image != null)
			{
				string tempFolder = PathSettings.FolderPaths.TempViz;
				string tempFileTag = Guid.NewGuid().ToString();
				if (image.PrimaryImageBuffer.Format != ImageBufferFormat.ARGB8 && image.PrimaryImageBuffer.Format.IsHdr())
				{
					image = ImageCopier.Convert(image, ImageBufferFormat.ARGB8);
				}

				if (image != null)
				{
					// for speed, if the image is not HDR, use a PNG
					string ext = image.PrimaryImageBuffer.Format.IsHdr() ? ".hdr" : ".png";
					string tempImageFile = Path.Combine(tempFolder, tempFileTag + ext);
					// this save can fail if another ip is trying to access the directory
					// especially when we have multiple soft restarts happening
					try
					{
						imageManager.SaveImage(image, tempImageFile, 1f, null);
						return tempImageFile;
					}
					catch (Exception e)
					{
						log.Error("Image save failed", e);
					}
				}
			}

			log.ErrorFormat("Failed to save image to temporary file");
			return null;
		}

		/// <summary>
		/// IsActive is set on the editor before anything else. Activating without a project sends
		/// the texture file, or a temp export when the file is not on disk, as the editor
		/// background, then stores the editor state and linked texture in one composite command.
		/// Activating with a non-empty project restores its state and relinks its textures,
		/// dropping any that cannot be resolved. Deactivating clears the editor state.
		/// </summary>
		public bool HdrEditorActive
		{
			get { return HdrEditingAvailable && HdrEditor.IsActive; }
			set
			{
				if (value == HdrEditorActive || !HdrEditingAvailable) return;
				HdrEditor.IsActive = value;
				if (value)
				{
					if (DataModel.HdrlsProjectData == null)
					{
						IInventoryTextureDataModel texture = DataModel.Texture;
						string imageFile = "";
						if (texture != null)
						{
							imageFile = texture.GetImagePath();
							if (!File.Exists(imageFile))
							{
								Image image = (animationAssetAccessor.GetAsset(texture) as ITextureWrapper)?.AssetImage;
								imageFile = SaveToCompatibleTempFile(image);
							}
						}
						HdrEditor.State = "";
						if (!string.IsNullOrEmpty(imageFile))
						{
							HdrEditor.SetBackground(imageFile);
						}

						using (changer.BeginCompositeCommand())
						{
							// When an unlicensed editor has a null state, an empty string is
							// stored. Project data then becomes non-null, so HdrHasProject turns
							// true even though there is no real state.
							string state = !HdrEditor_IsLicensed && HdrEditor.State == null ? string.Empty : HdrEditor.State;
							changer.ChangeProperty(DataModel, nameof(DataModel.HdrlsProjectData), state);
							if (!string.IsNullOrEmpty(imageFile))
							{
								changer.ChangeProperty(DataModel, nameof(DataModel.HdrlsLinkedTextures),
									new List<IInventoryTextureDataModel>() { texture });
							}
						}
					}
					else
					{
						if (DataModel.HdrlsProjectData != "")
						{
							HdrEditor.State = DataModel.HdrlsProjectData;
							var textures = new List<string>();
							foreach (var texture in DataModel.HdrlsLinkedTextures)
							{
								string imageFile = "";
								if (texture != null)
								{
									imageFile = texture.GetImagePath();
									if (!File.Exists(imageFile))
									{
										if (animationAssetAccessor.GetAsset(texture) is ITextureWrapper textureWrapper)
										{ 
											Image image = textureWrapper.AssetImage;
											imageFile = SaveToCompatibleTempFile(image);
										}
										else
										{
											imageFile = null;
										}
									}
								}
								if (!string.IsNullOrEmpty(imageFile))
								{
									textures.Add(imageFile);
								}
							}
							if (textures.Any())
							{
								HdrEditor.ReplaceLinkedTextureFilenames(textures);
							}
						}
					}
				}
				else
				{
					HdrEditor.State = null;
				}

				RaiseThisPropertyChanged();
				RaisePropertyChanged(nameof(HdrHasProject));
			}
		}

		/// <summary>
		/// Clicks are handled only while a project exists and the editor is open. This gates both
		/// the mouse actors and MouseClick.
		/// </summary>
		public bool HdrEditorLivePainting => HdrHasProject && HdrEditorOpen;

		/// <summary>
		/// Mouse actors are installed or removed on every set, even when the value is unchanged.
		/// Opening also activates the editor. IsOpen is written and raised only on a real change.
		/// </summary>
		public bool HdrEditorOpen
		{
			get { return HdrEditingAvailable && HdrEditor.IsOpen; }
			set
			{
				if (!HdrEditingAvailable) return;
				if (value)
				{
					SetHdrMouseActor();
				}
				else
				{
					RemoveHdrMouseActor();
				}
				if (value && !HdrEditorActive)
				{
					HdrEditorActive = true;
				}
				if (value != HdrEditorOpen)
				{
					HdrEditor.IsOpen = value;
					RaiseThisPropertyChanged();
				}
			}
		}

		private ClickMode hdrClickMode;

		/// <summary>
		/// An unset value falls back to ClickMode.Default.
		/// </summary>
		public ClickMode HdrClickMode
		{
			get { return hdrClickMode ?? ClickMode.Default; }
			set
			{
				if (hdrClickMode == value) return;
				hdrClickMode = value;
				RaiseThisPropertyChanged();
			}
		}

		/// <summary>
		/// A new list on each read, with Specular listed first.
		/// </summary>
		public IEnumerable<ClickMode> HdrClickModes => new List<ClickMode>
		{
			ClickMode.Specular,
			ClickMode.Diffuse,
			ClickMode.Environment
		};

		/// <summary>
		/// Editor state changes outside these setters, so all dependent HDR properties are
		/// refreshed together.
		/// </summary>
		private void HdrPropertiesChanged()
		{
			RaisePropertyChanged(nameof(HdrEditorActive));
			RaisePropertyChanged(nameof(HdrEditorOpen));
			RaisePropertyChanged(nameof(HdrHasProject));
			RaisePropertyChanged(nameof(HdrEditor_IsModified));
			RaisePropertyChanged(nameof(HdrEditor_IsLicensed));
		}

		/// <summary>
		/// Only file-update events while the model has an HDR project, the file exists and a
		/// viewport is visible change anything. File watching stops because the editor now supplies
		/// the texture. With a non-empty state, the project data, linked textures and texture are
		/// replaced in one composite command. With an empty state, only an existing texture is
		/// swapped. The HDR properties are raised for every event.
		/// </summary>
		private void HdrEditorOnEvent(object sender, EventArgs eventArgs)
		{
			if (HdrHasProject)
			{
				var fileUpdateEventArgs = eventArgs as HdrFileUpdateEventArgs;
				if (fileUpdateEventArgs != null)
				{
					DestroyFileSystemWatcher();
					var args = (eventArgs as HdrFileUpdateEventArgs);
					if (File.Exists(args.Filename))
					{
						string state = HdrEditor.State;
						var viewContext = ViewContext;
						if (viewContext != null)
						{
							var helper = viewContext.Get<IProjectDocumentHelpers>();
							if (!string.IsNullOrEmpty(state))
							{
								HdrTouchedByUnlicensedHdrls = false;
								string imageFile = fileUpdateEventArgs.Filename;
								var texture = helper.FindTexture(imageFile, TextureUsage.Color);
								string copyFile = null;
								// A file that already backs a project texture is copied to a temp
								// GUID name first, so FindOrBuildTexture receives a path
								// FindTexture did not match. The copy is deleted after the change.
								if (texture != null) // found texture already exists so make a copy
								{
									string tempFolder = PathSettings.FolderPaths.TempViz;
									copyFile = Path.Combine(tempFolder, Guid.NewGuid().ToString() + Path.GetExtension(imageFile));
									File.Copy(imageFile, copyFile);
									imageFile = copyFile;
								}
								texture = helper.FindOrBuildTexture(imageFile, wrapped: false);
								// Select is deferred: these textures are built when the sequence
								// is enumerated, not on this line.
								var linkedTextures = HdrEditor.GetLinkedTextureFilenames().Select(x => helper.FindOrBuildTexture(x, wrapped: false));
								using (changer.BeginCompositeCommand())
								{
									changer.ChangeProperty(DataModel, nameof(DataModel.HdrlsProjectData), HdrEditor.State);
									changer.ChangeProperty(DataModel, nameof(DataModel.HdrlsLinkedTextures), linkedTextures);
									changer.ChangeProperty(DataModel, nameof(DataModel.Texture), texture);
								}
								// need to update the thumbnail
								QueueRebuildThumbnail(false);
								
								if (copyFile != null)
								{
									File.Delete(copyFile);
								}
							}
							else
							{
								HdrTouchedByUnlicensedHdrls = true;
								if (DataModel.Texture != null)
								{
									string imageFile = fileUpdateEventArgs.Filename;
									var texture = helper.FindTexture(imageFile, TextureUsage.Color);
									string copyFile = null;
									if (texture != null) // found texture already exists so make a copy
									{
										string tempFolder = PathSettings.FolderPaths.TempViz;
										copyFile = Path.Combine(tempFolder, Guid.NewGuid().ToString() + Path.GetExtension(imageFile));
										File.Copy(imageFile, copyFile);
										imageFile = copyFile;
									}
									texture = helper.FindOrBuildTexture(imageFile, wrapped: false);
									using (changer.BeginCompositeCommand())
									{
										changer.ChangeProperty(DataModel, nameof(DataModel.Texture), texture);
									}
									// need to update the thumbnail
									QueueRebuildThumbnail(false);

									if (copyFile != null)
									{
										File.Delete(copyFile);
									}
								}
							}
						}
					}
				}
			}
			HdrPropertiesChanged();
		}

		/// <summary>
		/// Left clicks position the selected light and right clicks select one. Both actors stay
		/// enabled only while live painting is on.
		/// </summary>
		private void SetHdrMouseActor()
		{
			mouseActorManager.SetMouseActor(MouseButton.Left, ManipulatorToolCategory.Overlay, new DelegatedMouseClickActor(
				(viewport, location) => MouseClick(viewport, location, false),
				(viewport, location) => HdrEditorLivePainting
				)
			);
			mouseActorManager.SetMouseActor(MouseButton.Right, ManipulatorToolCategory.Overlay, new DelegatedMouseClickActor(
				(viewport, location) => MouseClick(viewport, location, true),
				(viewport, location) => HdrEditorLivePainting
				)
			);
		}

		private void RemoveHdrMouseActor()
		{
			mouseActorManager.RemoveMouseActor(MouseButton.Left, ManipulatorToolCategory.Overlay);
			mouseActorManager.RemoveMouseActor(MouseButton.Right, ManipulatorToolCategory.Overlay);
		}

		/// <summary>
		/// True only when both the left and right overlay actors are present.
		/// </summary>
		private bool HasHdrMouseActor()
		{
			return mouseActorManager.HasMouseActor(MouseButton.Left, ManipulatorToolCategory.Overlay) &&
				   mouseActorManager.HasMouseActor(MouseButton.Right, ManipulatorToolCategory.Overlay);
		}

		private IHdrEditor _hdrEditor;

		private DelegateCommand _saveToFileCommand;
		public DelegateCommand SaveToFileCommand => _saveToFileCommand ?? (_saveToFileCommand = new DelegateCommand(SaveEnvironmentTexture));

		/// <summary>
		/// A cancelled dialog or an empty file name aborts. The chosen folder becomes the dialog's
		/// starting folder next time.
		/// </summary>
		private void SaveEnvironmentTexture()
		{
			SaveFileDialog dialog = fileDialogManager.SaveEnvironmentFileDialog;
			dialog.FileName = string.Empty;
			if (dialog.ShowDialog(fileDialogManager.Win32Window) != DialogResult.OK) return;
			string @file = dialog.FileName;
			if (string.IsNullOrEmpty(@file)) return;
			dialog.InitialDirectory = Path.GetDirectoryName(@file);
			SaveEnvironmentTexture(@file);
		}

		/// <summary>
		/// Does nothing in physical-sky mode. A texture asset that is not loaded is acquired
		/// synchronously once, and the save is skipped if it is still missing. The model and image
		/// are captured in locals, so the long job uses them even if DataModel changes meanwhile.
		/// </summary>
		private void SaveEnvironmentTexture(string file)
		{
			if (EnablePhysicalSky) { return; }
			IInventoryTextureDataModel texture = DataModel.Texture;
			var textureWrapper = animationAssetAccessor.GetAsset(texture) as ITextureWrapper;
			if (textureWrapper == null)
			{
				projectAssetAcquisitionManager.AcquireRelevantAssets(texture, true, null, new DummyProgressState());
				textureWrapper = animationAssetAccessor.GetAsset(texture) as ITextureWrapper;
			}

			if (textureWrapper == null)
			{
				// Asset data not loaded.
				return;
			}

			Image img = textureWrapper.AssetImage;
			var dm = DataModel;
			longJobManager.RunLongJob(() => SaveEnvironmentTextureToFile(file, dm, texture, img, imageManager, projectDocumentHelpers, changer));
		}

		/// <summary>
		/// A buffer whose format is stored flipped is copied upright before saving. After a
		/// successful save the texture points to the new file and the node is renamed after it; for
		/// example, studio.hdr gives the name studio. Any exception is logged and returns false,
		/// and in that case the texture and name are left unchanged if the save itself failed.
		/// </summary>
		public static bool SaveEnvironmentTextureToFile(string filename, IBackgroundDataModel dm, IInventoryTextureDataModel texture, Image image, IImageManager imgManager, IProjectDocumentHelpers docHelpers, IUiChanger uiChanger)
		{
			try
			{
				var imageToSave = ImageCopier.IsFlipped(image.PrimaryImageBuffer.Format) ? ImageCopier.CopyFlipped(image) : image;
				imgManager.SaveImage(imageToSave, filename, 1.0f, new DummyProgressState());
				uiChanger.ChangeProperty(dm, nameof(IBackgroundDataModel.Texture), docHelpers.FindOrBuildTexture(filename, true));
				uiChanger.ChangeProperty(dm, nameof(IBackgroundDataModel.Name), Path.GetFileNameWithoutExtension(filename));
				return true;
			}
			catch (Exception e)
			{
				Log.Error($"Failed to save Environment image to {filename}.", e);
				return false;
			}
		}

		private ICommand _hdrStartCommand;

		/// <summary>
		/// Activates before opening, although opening would also activate, then refreshes all HDR
		/// properties.
		/// </summary>
		public ICommand HdrStartCommand => _hdrStartCommand ?? (_hdrStartCommand = new RelayCommand(a =>
		{
			HdrEditorActive = true;
			HdrEditorOpen = true;
			HdrPropertiesChanged();
		}));

		/// <summary>
		/// Remembers on unbind whether the editor was open, so binding again can reopen it.
		/// </summary>
		private bool _wasOpen;

		private ICommand _hdrPauseCommand;

		/// <summary>
		/// Pausing only closes the editor window. The editor stays active and its project state is
		/// kept.
		/// </summary>
		public ICommand HdrPauseCommand => _hdrPauseCommand ?? (_hdrPauseCommand = new RelayCommand(a =>
		{
			HdrEditorOpen = false;
		}));

		private ICommand _hdrStopCommand;

		/// <summary>
		/// Stopping deactivates the editor, clearing its state, and then ends the process. It is
		/// available only while the editor runs.
		/// </summary>
		public ICommand HdrStopCommand => _hdrStopCommand ?? (_hdrStopCommand = new RelayCommand(a =>
		{
			HdrEditorActive = false;
			HdrEditor.IsRunning = false;
			HdrPropertiesChanged();
		}, a => HdrEditingAvailable && HdrEditor.IsRunning));

		public ProjectViewModel ProjectsViewModel => documentViewModel.ProjectViewModel;

		/// <summary>
		/// Writes the project view model and the model's CausticSamplingEnabled. The model's
		/// notification then mirrors the same value back to the project view model.
		/// FloorCausticsLevel is raised only when sampling is turned on.
		/// </summary>
		public bool EnableCausticSampling
		{
			get
			{
				return ProjectsViewModel.EnableCausticSampling;
			}
			set
			{
				if (ProjectsViewModel.EnableCausticSampling == value)
				{
					return;
				}

				ProjectsViewModel.EnableCausticSampling = value;
				changer.ChangeProperty(DataModel, nameof(DataModel.CausticSamplingEnabled), value);
				RaiseThisPropertyChanged();
				if (value == true)
					RaisePropertyChanged(nameof(FloorCausticsLevel));
			}
		}

		public bool EnableRefractBackplate
		{
			get
			{
				return ProjectsViewModel.EnableRefractBackplate;
			}
			set
			{
				if (ProjectsViewModel.EnableRefractBackplate == value)
				{
					return;
				}
				ProjectsViewModel.EnableRefractBackplate = value;
				RaiseThisPropertyChanged();
			}
		}
		/// <summary>
		/// The level is roughness plus half the reflectivity. Example: roughness 0.25 and
		/// reflectivity 0.5 give (0.5 + 0.5) * 0.5 = 0.5. Raising the level moves reflectivity
		/// toward 1 and roughness toward 0.5, which together give (1 + 1) * 0.5 = 1. Lowering it
		/// moves both toward 0, which gives 0. The fraction comes from MathHelpers.Range of the new
		/// level between the old level and the end value.
		/// </summary>
		public float FloorCausticsLevel
		{
			get
			{
				float current_reflectivity = DataModel.Reflectivity;
				return (DataModel.GroundReflectionRoughness * 2f + current_reflectivity) * 0.5f;
			}
			set
			{
				float roughness, reflectivity;
				float floorCausticOldValue = FloorCausticsLevel;
				float floorCausticNewValue = value;

				if ((floorCausticNewValue > floorCausticOldValue) && (floorCausticOldValue < 1.0f))
				{
					float counter = MathHelpers.Range(floorCausticNewValue, floorCausticOldValue, 1.0f);
					reflectivity = MathHelpers.Lerp(DataModel.Reflectivity, 1.0f, counter);
					roughness = MathHelpers.Lerp(DataModel.GroundReflectionRoughness, 0.5f, counter);
				}
				else
				{
					// This takes care of both the case where the caustic level decreases and when it is at its
					// maximum value and increases - 
					float counter = MathHelpers.Range(floorCausticNewValue, floorCausticOldValue, 0.0f);
					reflectivity = MathHelpers.Lerp(DataModel.Reflectivity, 0f, counter);
					roughness = MathHelpers.Lerp(DataModel.GroundReflectionRoughness, 0f, counter);
				}
				// Assigning through the shadow-catcher setters applies their side effects:
				// EnableReflection is updated and the roughness maximum can grow.
				ShadowCatcherReflection = reflectivity;
				ShadowCatcherRoughness = roughness;
				RaiseThisPropertyChanged();
			}
		}
		/// <summary>
		/// Bounds are inclusive, so a point exactly on an edge counts as inside.
		/// </summary>
		private static bool IsOutsideOfViewport(IViewport vp, Point p)
		{
			return p.X < 0 || p.X > vp.Width || p.Y < 0 || p.Y > vp.Height;
		}

		/// <summary>
		/// Picks the scene under the cursor and builds a direction according to the click mode. It
		/// intersects that direction with the flat ground or the environment sphere of Radius
		/// around the origin, converts the hit to sphere u and v, and sends them to the editor.
		/// </summary>
		private bool MouseClick(IViewport viewport, Point mouseLocation, bool picking)
		{
			if (!HdrEditorLivePainting) return false;
			if (IsOutsideOfViewport(viewport, mouseLocation)) return false;
			if (viewport.DrawControl is var drawControl && drawControl != null)
			{
				var viewContext = ViewContext;
				var progressManager = viewContext.Get<IProgressManager>();
				var projectDrawingManager = viewContext.Get<IProjectDrawingManager>();
				var currents = viewContext.Get<IAnimationCurrents>();

				using var progressState = progressManager.CreateJob("Picking", ProgressCategories.UI | ProgressCategories.Drawing);
				var pickingResults = projectDrawingManager.Pick(currents, animationAssetAccessor, drawControl, mouseLocation, progressState);
				if (pickingResults.HitSomething)
				{
					float radius = Radius;
					var position = pickingResults.Position;
					var eye = pickingResults.Eye;
					var normal = pickingResults.Normal;

					if (HdrClickMode == ClickMode.Environment)
						normal = position - eye; // ray
					else if (HdrClickMode == ClickMode.Specular)
						normal = normal.Reflect(position - eye);

					// Intersection may be ray with a sphere or, if objects are rendered below ground, 
					// with a misc. plane (parallel to xz axis). Raytrace requires light to be above ground,
					// not including physical sky which follows environmental sphere
					Float3 intersection = Float3.Origin; 
					// Solving position.Y + t * normal.Y = 0 gives t = -position.Y / normal.Y.
					// Example: a start height of 2 with normal.Y of -0.5 gives t = 4, which lands
					// on y = 0.
					if ((BackgroundType == BackgroundType.Gumdrop) && (normal.Y < 0f))
						intersection = (-position.Y / normal.Y) * normal + position; // ray to plane
					else if ((position.Magnitude() >= 0f) && (normal.Magnitude() > 0f))
					{
						// Below is solve of the equation:
						// (normal * t + position)^2 = radius^2, t is the line parameter or distance from start
						// where (x, y, z)^2 = scalar dot product of (x, y, z) on itself
						// i.e. = x^2 + y^2 + z^2 (Dot() function)
						// (which describes the ray-to-environment intersection)
						// normal * normal * t^2 + 2 * normal * position * t + position^2 = radius^2
						// normal * normal * t^2 + 2 * normal * position * t + position^2 - radius^2 = 0
						var a = normal.Dot(normal);
						var b = normal.Dot(position) * 2f;
						var c = position.Dot(position) - radius * radius;
						// Only a positive discriminant gives a hit; otherwise the intersection
						// stays at the origin. The larger root (+sqrt) is taken. Example: a start
						// at the origin with a unit direction and radius 10 gives a = 1, b = 0, c
						// = -100, d = 400 and t = 20 / 2 = 10.
						float d = b * b - 4 * a * c;
						if (d > 0)
						{
							float t = (float)((-b + Math.Sqrt(d)) / (2f * a));
							intersection = position + normal * t;
						}
					}

					// U is the polar angle over 2π plus 0.75 plus Rotation / 360, and it is not
					// wrapped into 0 to 1 here. Example: angle 0 with Rotation 90 gives 1.0. V
					// maps the elevation seen from height |Height| from [-π/2, π/2] into a range
					// and inverts it.
					var v = (intersection).SwapYZ();
					v = v.NormalizeSafely();
					var polar = v.ToPolar();
					double sphereU = polar.x / ((float)Math.PI * 2) + 0.75f + Rotation / 360;
					if (!FlipImageX) sphereU = 1 - sphereU; // Image has been flipped so coordinates are too.
					float sphereV = 1 - MathHelpers.Range(Float3.CalculatePsi(intersection - new Float3(0f, Math.Abs(Height), 0f)), -(float)Math.PI / 2, (float)Math.PI / 2);

					// The right button, which passes picking as true, selects the light nearest to
					// u and v. The left button moves the current light there.
					if (picking)
						HdrEditor.SelectLight(sphereU, sphereV);
					else
						HdrEditor.PositionLight(sphereU, sphereV);
				}
			}
			// Returns true whenever live painting is on and the point is inside the viewport, even
			// when nothing was hit.
			return true;
		}

		/// <summary>
		/// On unbind it remembers whether the editor was open and deactivates it. On bind it
		/// reopens when a project existed, was open and the editor still runs, or when the project
		/// data is the empty string stored for an unlicensed editor.
		/// </summary>
		public void OnDataContextBinding(object view, bool binding)
		{
			if (!binding)
			{
				_wasOpen = HdrEditorOpen;
				HdrEditorActive = false;
				return;
			}
			if ((HdrHasProject && _wasOpen && HdrEditor_IsRunning) || DataModel.HdrlsProjectData == "")
			{
				HdrEditorOpen = true;
			}
		}

		private void DataModelAnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			DetermineIsAnimated();
		}

		private void DetermineIsAnimated()
		{
			// We are being notified of asynchronous file loading that is taking place off the main UI thread.
			// If we don't make this call from the main thread, the INotifyPropertyChanged event will
			// not get to the UI.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new VoidDelegate(DetermineIsAnimated));
				return;
			}
			Dispatcher?.VerifyAccess();
			// Animated when the first Animations element is non-null; an empty collection means
			// not animated.
			IsAnimated = DataModel.Animations.FirstOrDefault() != null;
		}

		private bool isAnimated;

		/// <summary>
		/// Raises a notification only on a real change.
		/// </summary>
		public override bool IsAnimated
		{
			get
			{
				return isAnimated;
			}

			set
			{
				if (isAnimated == value)
				{
					return;
				}

				isAnimated = value;
				RaiseThisPropertyChanged();
			}
		}

		/// <summary>
		/// Logger used by SaveToCompatibleTempFile for save failures.
		/// </summary>
		private static ILog log = LogManager.GetLogger();
	}
}
