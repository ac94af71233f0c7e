/*
 * Presents a positionable data model to a bound view as editable transform, pivot and mesh-offset
 * values, plus commands that rotate, flip, zero and reparent it. Each setter turns the edited part
 * (translation, rotation or scale) back into a full Matrix34 and writes it through the changer or
 * the position changer, never straight onto the model. Follow, mate and aim commands change the
 * Parent or AimParentTransform link inside one composite command. They keep either the object's
 * own world matrix or a target's world matrix, so the object stays put or snaps onto the target. A
 * PropertyChanged handler on the data model re-raises every derived property on the dispatcher
 * thread and keeps the current follow and aim view models in step with the model.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Manipulate;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.Thumbnail;
    using Daldarix.Common.Project.Base;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.LorbeTra.Manipulate;
    using Daldarix.LorbeTra.Manipulate.Interfaces;

    using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

    /// <summary>
    /// Base view model for data models that have a position, a pivot, a mesh offset and, when the
    /// model is aimable, an aim target. Derived types supply T and may override CanFollow.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public abstract class PositionableViewModel<T> : BaseDataModelViewModel<T>
        where T : class, IPositionableDataModel
    {
        /// <summary>
        /// Supplies the candidate view models for the follow, mate and aim pickers; its change
        /// event is subscribed in the constructor.
        /// </summary>
        private readonly FollowableViewModelProvider followableViewModelProvider;

        /// <summary>
        /// Read only by UseWcs: when this is null or in absolute mode, Transform and the values
        /// built on it work in world space, otherwise in the parent's local space.
        /// </summary>
        protected IManipulatePositionMode manipulatePositionMode;

        /// <summary>
        /// Makes ResolveParentTransform run its matching only once per instance.
        /// </summary>
        private bool hasResolvedInitParentTransform;

        /// <summary>
        /// The follow or mate target the user picked but has not applied yet; CanFollowObject and
        /// the handlers read it.
        /// </summary>
        private IBaseDataModelViewModel selectedFollowableObject;

        /// <summary>
        /// The view model of the data model's actual Parent, set by ResolveParentTransform and by
        /// the Parent branch of PositionablePropertyChanged.
        /// </summary>
        private IBaseDataModelViewModel currentFollowObject;

        /// <summary>
        /// The aim target the user picked but has not applied yet; CanAimFollowObject and
        /// HandleAimFollowObject read it.
        /// </summary>
        private IBaseDataModelViewModel selectedAimFollowableObject;

        /// <summary>
        /// The view model of the model's actual AimParentTransform, kept in step in the same way as
        /// currentFollowObject.
        /// </summary>
        private IBaseDataModelViewModel currentAimFollowObject;

        /// <summary>
        /// Command fields start null and are created on first read of their property, then reused.
        /// </summary>
        private RelayCommand zeroTransformCommand;

        private RelayCommand zeroPivotCommand;

        private RelayCommand rotateXNinetyDegreesCommand;

        private RelayCommand rotateYNinetyDegreesCommand;

        private RelayCommand rotateZNinetyDegreesCommand;

        private RelayCommand flipXCommand;

        private RelayCommand flipYCommand;

        private RelayCommand flipZCommand;

        private DelegateCommand mateToObjectCommand;

        private DelegateCommand followObjectCommand;

        private DelegateCommand clearFollowObjectCommand;

        private DelegateCommand aimFollowObjectCommand;

        private DelegateCommand clearAimFollowObjectCommand;

        /// <summary>
        /// Every hierarchy type except MateTo, which only HandleMateToObject sets, so the picker
        /// cannot choose it. Except is deferred, so the query is re-evaluated on each enumeration.
        /// </summary>
        private readonly IEnumerable<PositionableHierarchyType> positionableHierarchyTypes =
            Enum.GetValues(typeof(PositionableHierarchyType))
                .OfType<PositionableHierarchyType>()
                .Except(new[] { PositionableHierarchyType.MateTo });

        protected PositionableViewModel(
                                        IUiChanger changer,
                                        IProjectPackageDataStoreProvider projectDataStoreProvider,
                                        ICurrentViewportContextProvider currentViewportContextProvider,
                                        IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
                                        IUserSettings userSettings,
                                        IUiPositionChanger positionChanger,
                                        IAnimationAssetAccessor animationAssetAccessor,
                                        IDeveloperSettings developerSettings,
                                        FollowableViewModelProvider followableViewModelProvider,
                                        IComposerProductSettings productSettings)

            : base(
                   changer,
                   projectDataStoreProvider,
                   currentViewportContextProvider,
                   nodeThumbnailQueue,
                   userSettings,
                   positionChanger,
                   animationAssetAccessor,
                   developerSettings,
                   productSettings)
        {
            // The handler only re-raises AvailableFollowableObjects, so bindings re-read the
            // filtered list.
            this.followableViewModelProvider = followableViewModelProvider;
            this.followableViewModelProvider.AvailableFollowableViewModelsChanged +=
                this.OnAvailableFollowableViewModelsChanged;

            // Cached because SupportsAimFollow reads it on every evaluation.
            this.FeatureSettings = productSettings.FeatureSettings;
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so only the
        /// current model drives the re-raised properties.
        /// </summary>
        public override T DataModel
        {
            set
            {
                if (this.DataModel != null)
                {
                    this.DataModel.PropertyChanged -= this.PositionablePropertyChanged;
                }

                base.DataModel = value;

                // Subscribes without a null check, so a null value cannot be assigned here.
                this.DataModel.PropertyChanged += this.PositionablePropertyChanged;

                // SupportsAimFollow depends on whether the new model is aimable, so bindings must
                // re-read it.
                this.RaisePropertyChanged("SupportsAimFollow");
            }
        }

        public override bool IsLocked
        {
            get
            {
                // Throws when called off the dispatcher's thread; the check is skipped when there
                // is no dispatcher.
                this.Dispatcher?.VerifyAccess();
                return this.DataModel.IsLocked;
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                // The change is passed on only when the value differs, so setting the same lock
                // state records nothing.
                this.changer.ChangePropertyIfNotEqual(this.DataModel, "IsLocked", this.DataModel.IsLocked, value);
            }
        }

        public bool IsMovable
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return this.DataModel.IsMovable;
            }
        }

        public bool IsRotatable
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return this.DataModel.IsRotatable;
            }
        }

        public bool IsScaleable
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return this.DataModel.IsScalable;
            }
        }

        /// <summary>
        /// Null when no data model is set yet, instead of throwing.
        /// </summary>
        public IPositionableDataModel ParentTransform
        {
            get
            {
                if (this.DataModel != null)
                {
                    return this.DataModel.Parent;
                }

                return null;
            }
        }

        /// <summary>
        /// True when no mode is set, so world space is the default.
        /// </summary>
        public bool UseWcs => this.manipulatePositionMode == null || this.manipulatePositionMode.AbsoluteMode;

        /// <summary>
        /// The matrix the user edits: the mesh offset followed by the world matrix in WCS mode or
        /// the local Position otherwise.
        /// </summary>
        public Matrix34 Transform
        {
            get
            {
                this.Dispatcher?.VerifyAccess();

                Matrix34 m = this.UseWcs
                                 ? this.DataModel.GetWorldMatrix()
                                 : this.DataModel.Position;

                // Mesh offset goes on the left; the setter strips it with the inverse on the same
                // side.
                return this.DataModel.MeshOffset * m;
            }

            // Runs the getter backwards: remove the mesh offset, convert world to local if needed,
            // then store it as Position.
            set
            {
                this.Dispatcher?.VerifyAccess();

                Matrix34 m = this.DataModel.MeshOffset.Invert() * value;

                if (this.UseWcs)
                {
                    // Part instances take this conversion even with no Parent, so their stored
                    // Position stays relative to whatever GetParentWorldMatrix supplies.
                    if (this.DataModel.Parent != null || this.DataModel is IPartInstanceDataModel)
                    {
                        // Multiplying by the inverse parent world matrix on the right turns the
                        // world matrix into the local Position.
                        m *= this.DataModel.GetParentWorldMatrix().Invert();
                    }
                }

                this.changer.ChangeProperty(this.DataModel, "Position", m);
            }
        }

        /// <summary>
        /// Edits the pivot, read as the bare local Position with no mesh offset and no world
        /// conversion.
        /// </summary>
        public Matrix34 PivotTransform
        {
            get
            {
                this.Dispatcher?.VerifyAccess();

                return this.DataModel.Position;
            }

            set
            {
                // The composite groups all the changes ChangePivotPoint makes into one command.
                using (this.changer.BeginCompositeCommand())
                {
                    this.positionChanger.ChangePivotPoint(
                        this.DataModel,
                        value * this.DataModel.GetParentWorldMatrix());
                }
            }
        }

        /// <summary>
        /// The translation row D of Transform, so it follows the same world/local and mesh-offset
        /// rules.
        /// </summary>
        public Float3 Position
        {
            get
            {
                this.VerifyAccess();

                return this.Transform.D;
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                // Only D is replaced, so the rotation and scale rows of Transform are kept.
                Matrix34 m = this.Transform;
                m.D = value;
                this.Transform = m;
            }
        }

        /// <summary>
        /// The rotation part of Transform as three angles, from splitting the matrix into scale s,
        /// translation d and rotation r.
        /// </summary>
        public Float3 Rotation
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                Float3 s, d, r;
                Matrix34.Decompose(this.Transform, out s, out d, out r);
                // Multiplies by 180/π, so the bound value is in degrees; the setter divides by the
                // same factor.
                return r * new Float3(
                               57.29577951308232,
                               57.29577951308232,
                               57.29577951308232);
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                Float3 s, d, r;
                Matrix34.Decompose(this.Transform, out s, out d, out r);
                r = value / new Float3(
                                57.29577951308232,
                                57.29577951308232,
                                57.29577951308232);
                // Rebuilt from the old scale and translation with the new angles, so only rotation
                // changes.
                Matrix34 f = Matrix34.Compose(s, d, r);
                this.Transform = f;
            }
        }

        /// <summary>
        /// Length of each axis row of Transform; lengths are never negative, so a mirrored axis
        /// still reads positive.
        /// </summary>
        public Float3 Scale
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return new Float3(
                    this.Transform.A.Magnitude(),
                    this.Transform.B.Magnitude(),
                    this.Transform.C.Magnitude());
            }

            // Applies the new scale as a ratio to the current one rather than rebuilding the
            // matrix.
            set
            {
                this.Dispatcher?.VerifyAccess();
                // Keeps the sign and raises each magnitude to at least 0.001; Math.Sign(0) is 0,
                // so 0 becomes +0.001 and -0.0002 becomes -0.001.
                value = new Float3(
                    Math.Sign(value.X) >= 0 ? Math.Max(Math.Abs(value.X), 1.0e-3) : -Math.Max(Math.Abs(value.X), 1.0e-3),
                    Math.Sign(value.Y) >= 0 ? Math.Max(Math.Abs(value.Y), 1.0e-3) : -Math.Max(Math.Abs(value.Y), 1.0e-3),
                    Math.Sign(value.Z) >= 0 ? Math.Max(Math.Abs(value.Z), 1.0e-3) : -Math.Max(Math.Abs(value.Z), 1.0e-3));
                // Per-axis ratio: current (2,2,2) set to (4,1,2) gives (2,0.5,1). A negative entry
                // flips that axis, because the current lengths are positive.
                Float3 os = value / this.Scale;
                // The scale matrix goes before Transform, so it scales the object's own axes and
                // leaves the translation row as it is.
                var m = Matrix34.Scale(os) * this.Transform;
                this.Transform = m;
            }
        }

        /// <summary>
        /// Average of the absolute per-axis scales: (1,2,3) gives 2.
        /// </summary>
        public double OverallScale
        {
            get
            {
                Float3 os = this.Scale;
                return (Math.Abs(os.X) + Math.Abs(os.Y) + Math.Abs(os.Z)) / 3;
            }

            // Scales all three axes by one factor so their ratios stay the same.
            set
            {
                value = Math.Max(value, 1.0e-3);
                Float3 os = this.Scale;
                double sca = this.OverallScale;
                // With scale (1,2,3) and value 4, the factor is 4/2 = 2, giving (2,4,6).
                var res = new Float3(os.X * value / sca, os.Y * value / sca, os.Z * value / sca);
                this.Scale = res;
            }
        }

        /// <summary>
        /// Same as Position, but for the pivot matrix.
        /// </summary>
        public Float3 PivotPosition
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                // PivotTransform is the local Position, so this ignores the mesh offset and WCS
                // mode.
                return this.PivotTransform.D;
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                Matrix34 m = this.PivotTransform;
                m.D = value;
                // Goes through the PivotTransform setter, so ChangePivotPoint applies the change.
                this.PivotTransform = m;
            }
        }

        /// <summary>
        /// Same degree conversion as Rotation, applied to the pivot matrix.
        /// </summary>
        public Float3 PivotRotation
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                Float3 s, d, r;
                Matrix34.Decompose(this.PivotTransform, out s, out d, out r);
                return r * new Float3(
                               57.29577951308232,
                               57.29577951308232,
                               57.29577951308232);
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                Float3 s, d, r;
                Matrix34.Decompose(this.PivotTransform, out s, out d, out r);
                r = value / new Float3(
                                57.29577951308232,
                                57.29577951308232,
                                57.29577951308232);
                // Old scale and translation are kept; only the angles change.
                Matrix34 f = Matrix34.Compose(s, d, r);
                this.PivotTransform = f;
            }
        }

        /// <summary>
        /// Axis-row lengths of the pivot matrix, never negative.
        /// </summary>
        public Float3 PivotScale
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return new Float3(
                    this.PivotTransform.A.Magnitude(),
                    this.PivotTransform.B.Magnitude(),
                    this.PivotTransform.C.Magnitude());
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                // Same sign-keeping clamp to a magnitude of at least 0.001 as Scale.
                value = new Float3(
                    Math.Sign(value.X) >= 0 ? Math.Max(Math.Abs(value.X), 1.0e-3) : -Math.Max(Math.Abs(value.X), 1.0e-3),
                    Math.Sign(value.Y) >= 0 ? Math.Max(Math.Abs(value.Y), 1.0e-3) : -Math.Max(Math.Abs(value.Y), 1.0e-3),
                    Math.Sign(value.Z) >= 0 ? Math.Max(Math.Abs(value.Z), 1.0e-3) : -Math.Max(Math.Abs(value.Z), 1.0e-3));
                // Ratio of new to current pivot scale, applied before the pivot matrix so the
                // translation is kept.
                Float3 os = value / this.PivotScale;
                var m = Matrix34.Scale(os) * this.PivotTransform;
                this.PivotTransform = m;
            }
        }

        /// <summary>
        /// Mean absolute pivot scale; the setter scales all axes by value over this mean.
        /// </summary>
        public double PivotOverallScale
        {
            get
            {
                Float3 os = this.PivotScale;
                return (Math.Abs(os.X) + Math.Abs(os.Y) + Math.Abs(os.Z)) / 3;
            }

            set
            {
                // Clamps to at least 0.001 before the ratio, so a zero or negative entry cannot
                // collapse the pivot.
                value = Math.Max(value, 1.0e-3);
                Float3 os = this.PivotScale;
                double sca = this.PivotOverallScale;
                var res = new Float3(os.X * value / sca, os.Y * value / sca, os.Z * value / sca);
                this.PivotScale = res;
            }
        }

        /// <summary>
        /// Translation of the mesh offset. It is written directly to the MeshOffset property with
        /// no world conversion.
        /// </summary>
        public Float3 MeshOffsetPosition
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return this.DataModel.MeshOffset.D;
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                Matrix34 m = this.DataModel.MeshOffset;
                m.D = value;
                // A MeshOffset change makes PositionablePropertyChanged re-raise Transform and its
                // parts, because Transform includes the offset.
                this.changer.ChangeProperty(this.DataModel, "MeshOffset", m);
            }
        }

        /// <summary>
        /// Mesh-offset rotation in degrees, by the same decompose/compose round trip as Rotation.
        /// </summary>
        public Float3 MeshOffsetRotation
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                Float3 s, d, r;
                Matrix34.Decompose(this.DataModel.MeshOffset, out s, out d, out r);
                return r * new Float3(
                               57.29577951308232,
                               57.29577951308232,
                               57.29577951308232);
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                Float3 s, d, r;
                Matrix34.Decompose(this.DataModel.MeshOffset, out s, out d, out r);
                r = value / new Float3(
                                57.29577951308232,
                                57.29577951308232,
                                57.29577951308232);
                Matrix34 f = Matrix34.Compose(s, d, r);
                // Only the rotation differs from the stored offset; scale s and translation d come
                // from it unchanged.
                this.changer.ChangeProperty(this.DataModel, "MeshOffset", f);
            }
        }

        /// <summary>
        /// Axis-row lengths of the mesh offset.
        /// </summary>
        public Float3 MeshOffsetScale
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return new Float3(
                    this.DataModel.MeshOffset.A.Magnitude(),
                    this.DataModel.MeshOffset.B.Magnitude(),
                    this.DataModel.MeshOffset.C.Magnitude());
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                // Same sign-keeping clamp to at least 0.001 per axis.
                value = new Float3(
                    Math.Sign(value.X) >= 0 ? Math.Max(Math.Abs(value.X), 1.0e-3) : -Math.Max(Math.Abs(value.X), 1.0e-3),
                    Math.Sign(value.Y) >= 0 ? Math.Max(Math.Abs(value.Y), 1.0e-3) : -Math.Max(Math.Abs(value.Y), 1.0e-3),
                    Math.Sign(value.Z) >= 0 ? Math.Max(Math.Abs(value.Z), 1.0e-3) : -Math.Max(Math.Abs(value.Z), 1.0e-3));

                // Ratio applied before the stored offset, so the offset's translation row is kept.
                Float3 os = value / this.MeshOffsetScale;
                this.changer.ChangeProperty(
                    this.DataModel,
                    "MeshOffset",
                    Matrix34.Scale(os) * this.DataModel.MeshOffset);
            }
        }

        public IFeatureSettings FeatureSettings { get; private set; }

        /// <summary>
        /// Derived types can override this to opt out of following.
        /// </summary>
        public virtual bool CanFollow => true;

        /// <summary>
        /// False when the feature is switched off, when there is no model, or when the model cannot
        /// aim.
        /// </summary>
        public bool SupportsAimFollow =>
            this.FeatureSettings.SupportsCameraAimAndFollow && this.BaseDataModel != null
            && (this.BaseDataModel is IAimableDataModel);

        /// <summary>
        /// Excludes this object by Guid, so it cannot pick itself. Gives an empty list when the
        /// provider has none. The Where query is deferred and re-filters on each enumeration.
        /// </summary>
        public IEnumerable<IBaseDataModelViewModel> AvailableFollowableObjects =>
            this.followableViewModelProvider.AvailableFollowableViewModels != null
                ? this.followableViewModelProvider.AvailableFollowableViewModels.Where(
                    x => x.BaseDataModel.Guid != this.DataModel.Guid)
                : new List<IBaseDataModelViewModel>();

        /// <summary>
        /// The setter always raises the change and re-queries the mate, follow and aim commands,
        /// because their CanExecute reads this selection.
        /// </summary>
        public IBaseDataModelViewModel SelectedFollowableObject
        {
            get
            {
                return this.selectedFollowableObject;
            }

            set
            {
                this.selectedFollowableObject = value;
                this.RaiseThisPropertyChanged("SelectedFollowableObject");
                this.InvalidateMateAndFollowCommands();
            }
        }

        /// <summary>
        /// Set only from resolution and model change events, never by the view.
        /// </summary>
        public IBaseDataModelViewModel CurrentFollowObject
        {
            get
            {
                return this.currentFollowObject;
            }

            private set
            {
                // The skip applies only when both the new and the current value have models;
                // setting null always goes through.
                if (value != null && value.BaseDataModel != null && this.currentFollowObject != null)
                {
                    // we are just trying to raise the property, don't really need to select the same item.
                    if (value.BaseDataModel.Guid == this.BaseDataModel.Guid
                        || value.BaseDataModel.Guid == this.currentFollowObject.BaseDataModel.Guid)
                    {
                        return;
                    }
                }

                // Invalidating here lets CanFollowObject reject the new current target.
                this.currentFollowObject = value;
                this.RaiseThisPropertyChanged("CurrentFollowObject");
                this.InvalidateMateAndFollowCommands();
            }
        }

        /// <summary>
        /// The aim-side selection; its setter also re-queries the commands.
        /// </summary>
        public IBaseDataModelViewModel SelectedAimFollowableObject
        {
            get
            {
                return this.selectedAimFollowableObject;
            }

            set
            {
                this.selectedAimFollowableObject = value;
                this.RaiseThisPropertyChanged("SelectedAimFollowableObject");
                this.InvalidateMateAndFollowCommands();
            }
        }

        /// <summary>
        /// Mirrors CurrentFollowObject with the same skip rule, but its setter does not re-query
        /// the commands.
        /// </summary>
        public IBaseDataModelViewModel CurrentAimFollowObject
        {
            get
            {
                return this.currentAimFollowObject;
            }

            private set
            {
                if (value != null && value.BaseDataModel != null && this.currentAimFollowObject != null)
                {
                    // we are just trying to raise the property, don't really need to select the same item.
                    if (value.BaseDataModel.Guid == this.BaseDataModel.Guid
                        || value.BaseDataModel.Guid == this.currentAimFollowObject.BaseDataModel.Guid)
                    {
                        return;
                    }
                }

                this.currentAimFollowObject = value;
                this.RaiseThisPropertyChanged("CurrentAimFollowObject");
            }
        }

        public IEnumerable<PositionableHierarchyType> PositionableHierarchyTypes => this.positionableHierarchyTypes;

        /// <summary>
        /// Reads straight from the model; there is no backing field.
        /// </summary>
        public PositionableHierarchyType SelectedPositionableHierarchyType
        {
            get
            {
                return this.DataModel.ParentTransformType;
            }

            set
            {
                // Returns early on an equal value, so nothing is recorded and the world matrix is
                // not re-applied.
                if (this.DataModel.ParentTransformType == value)
                {
                    return;
                }

                // Captured before the type change, because the change can alter how the world
                // matrix is derived.
                Matrix34 worldMatrix = this.DataModel.GetWorldMatrix();
                this.changer.ChangeProperty(this.DataModel, "ParentTransformType", value);
                // Puts the previous world matrix back, so the object stays where it was under the
                // new hierarchy type.
                this.positionChanger.ChangeWorldPosition(this.DataModel, worldMatrix);
            }
        }

        /// <summary>
        /// Rotates about the object's own origin in world space. It ignores WCS mode and the mesh
        /// offset.
        /// </summary>
        private void Rotate(float degrees, Float3 axis)
        {
            Matrix34 m = this.DataModel.GetWorldMatrix();
            // Degrees become radians for Matrix34.Rotation. The rotation goes after the world
            // matrix, which also rotates the translation row.
            Matrix34 n = m * Matrix34.Rotation(MathHelpers.DegreesToRadians(degrees), axis);
            // Restores the original translation, so the object turns in place instead of swinging
            // around the world origin.
            n.D = m.D;
            this.positionChanger.ChangeWorldPosition(this.DataModel, n);
        }

        /// <summary>
        /// Negates the X axis by putting a scale matrix before the world matrix, then writes it
        /// back as a world position.
        /// </summary>
        public void FlipX()
        {
            this.positionChanger.ChangeWorldPosition(
                this.DataModel,
                Matrix34.Scale(new Float3(-1, 1, 1)) * this.DataModel.GetWorldMatrix());
        }

        /// <summary>
        /// Same as FlipX for the Y axis.
        /// </summary>
        public void FlipY()
        {
            this.positionChanger.ChangeWorldPosition(
                this.DataModel,
                Matrix34.Scale(new Float3(1, -1, 1)) * this.DataModel.GetWorldMatrix());
        }

        /// <summary>
        /// Same as FlipX for the Z axis.
        /// </summary>
        public void FlipZ()
        {
            this.positionChanger.ChangeWorldPosition(
                this.DataModel,
                Matrix34.Scale(new Float3(1, 1, -1)) * this.DataModel.GetWorldMatrix());
        }

        /// <summary>
        /// Matches the model's Parent and AimParentTransform to view models by Guid, once.
        /// </summary>
        public void ResolveParentTransform(List<IBaseDataModelViewModel> viewModels)
        {
            // With a null model or list it returns without setting the flag, so a later call can
            // still resolve.
            if (this.DataModel == null || viewModels == null || this.hasResolvedInitParentTransform)
            {
                return;
            }

            if (this.DataModel is IAimableDataModel aimable && aimable.AimParentTransform != null)
            {
                // Without a Guid match FirstOrDefault gives null, which clears the current aim
                // object.
                this.CurrentAimFollowObject = viewModels.FirstOrDefault(
                    x => x.BaseDataModel != null && x.BaseDataModel.Guid == aimable.AimParentTransform.Guid);
            }

            if (this.DataModel.Parent != null)
            {
                this.CurrentFollowObject = viewModels.FirstOrDefault(
                    x => x.BaseDataModel != null && x.BaseDataModel.Guid == this.DataModel.Parent.Guid);
            }

            // Set even if nothing matched, so later calls do nothing; from then on, change events
            // keep these in step.
            this.hasResolvedInitParentTransform = true;
        }

        /// <summary>
        /// Created once and cached; the parameter is ignored.
        /// </summary>
        public ICommand ZeroTransformCommand => this.zeroTransformCommand ?? (this.zeroTransformCommand =
                                                    new RelayCommand(
                                                        param =>
                                                            {
                                                                this.ZeroTransform();
                                                            }));

        /// <summary>
        /// Stores the inverse mesh offset as Position, so in local mode Transform = MeshOffset ×
        /// MeshOffset⁻¹ = identity.
        /// </summary>
        public void ZeroTransform()
        {
            this.changer.ChangeProperty(this.DataModel, "Position", this.DataModel.MeshOffset.Invert());
        }

        public ICommand ZeroPivotCommand => this.zeroPivotCommand ?? (this.zeroPivotCommand =
                                                new RelayCommand(
                                                    param =>
                                                        {
                                                            this.ZeroPivot();
                                                        }));

        /// <summary>
        /// Moves the pivot onto the visible transform: before, local Transform is MeshOffset ×
        /// Position; after, it is Identity × (MeshOffset × Position), the same matrix. The first
        /// change must read MeshOffset before the second resets it.
        /// </summary>
        public void ZeroPivot()
        {
            // apply mesh offset to position;
            this.changer.ChangeProperty(
                this.DataModel,
                "Position",
                this.DataModel.MeshOffset * this.DataModel.Position);

            // zero out mesh offset
            this.changer.ChangeProperty(this.DataModel, "MeshOffset", Matrix34.Identity);
        }

        /// <summary>
        /// Lazily created and cached; the parameter is ignored.
        /// </summary>
        public ICommand RotateXNinetyDegreesCommand
        {
            get
            {
                return this.rotateXNinetyDegreesCommand
                       ?? (this.rotateXNinetyDegreesCommand = new RelayCommand(
                               param =>
                                   {
                                       this.RotateXNinetyDegrees();
                                   }));
            }
        }

        /// <summary>
        /// Quarter turn about the world X axis, in place, through Rotate.
        /// </summary>
        public void RotateXNinetyDegrees()
        {
            this.Rotate(90.0f, Float3.XAxis);
        }

        public ICommand RotateYNinetyDegreesCommand
        {
            get
            {
                return this.rotateYNinetyDegreesCommand
                       ?? (this.rotateYNinetyDegreesCommand = new RelayCommand(
                               param =>
                                   {
                                       this.RotateYNinetyDegrees();
                                   }));
            }
        }

        /// <summary>
        /// Quarter turn about the world Y axis.
        /// </summary>
        public void RotateYNinetyDegrees()
        {
            this.Rotate(90.0f, Float3.YAxis);
        }

        public ICommand RotateZNinetyDegreesCommand
        {
            get
            {
                return this.rotateZNinetyDegreesCommand
                       ?? (this.rotateZNinetyDegreesCommand = new RelayCommand(
                               param =>
                                   {
                                       this.RotateZNinetyDegrees();
                                   }));
            }
        }

        /// <summary>
        /// Quarter turn about the world Z axis.
        /// </summary>
        public void RotateZNinetyDegrees()
        {
            this.Rotate(90.0f, Float3.ZAxis);
        }

        /// <summary>
        /// The three flip commands are lazily created and cached and ignore their parameter.
        /// </summary>
        public ICommand FlipXCommand =>
            this.flipXCommand ?? (this.flipXCommand = new RelayCommand(param => { this.FlipX(); }));

        public ICommand FlipYCommand =>
            this.flipYCommand ?? (this.flipYCommand = new RelayCommand(param => { this.FlipY(); }));

        public ICommand FlipZCommand =>
            this.flipZCommand ?? (this.flipZCommand = new RelayCommand(param => { this.FlipZ(); }));

        /// <summary>
        /// Mate and follow share the same CanExecute rule and differ only in their handlers.
        /// </summary>
        public ICommand MateToObjectCommand => this.mateToObjectCommand
                                               ?? (this.mateToObjectCommand = new DelegateCommand(
                                                       this.HandleMateToObject,
                                                       this.CanFollowObject));

        public ICommand FollowObjectCommand => this.followObjectCommand
                                               ?? (this.followObjectCommand = new DelegateCommand(
                                                       this.HandleFollowObject,
                                                       this.CanFollowObject));

        /// <summary>
        /// No CanExecute predicate is passed for the clear commands.
        /// </summary>
        public ICommand ClearFollowObjectCommand => this.clearFollowObjectCommand
                                                    ?? (this.clearFollowObjectCommand = new DelegateCommand(
                                                            this.HandleClearFollowObject));

        /// <summary>
        /// Uses the aim-specific rule, which also requires this model to be aimable.
        /// </summary>
        public ICommand AimFollowObjectCommand => this.aimFollowObjectCommand
                                                  ?? (this.aimFollowObjectCommand = new DelegateCommand(
                                                          this.HandleAimFollowObject,
                                                          this.CanAimFollowObject));

        public ICommand ClearAimFollowObjectCommand => this.clearAimFollowObjectCommand
                                                       ?? (this.clearAimFollowObjectCommand = new DelegateCommand(
                                                               this.HandleClearAimFollowObject));

        /// <summary>
        /// Null-conditional because commands exist only after their property was first read;
        /// nothing needs refreshing before then.
        /// </summary>
        private void InvalidateMateAndFollowCommands()
        {
            this.mateToObjectCommand?.Invalidate();
            this.followObjectCommand?.Invalidate();
            this.aimFollowObjectCommand?.Invalidate();
        }

        /// <summary>
        /// Allows follow or mate only when the selection is a positionable model other than this
        /// one and not the current parent, and this object is not among its ancestors.
        /// </summary>
        private bool CanFollowObject()
        {
            IPositionableDataModel newFollowObject = (this.selectedFollowableObject as IBaseDataModelViewModel)
                ?.BaseDataModel as IPositionableDataModel;
            if (newFollowObject == null)
            {
                return false;
            }

            if (newFollowObject.Guid == this.DataModel.Guid)
            {
                return false;
            }

            if (this.currentFollowObject != null && this.currentFollowObject.BaseDataModel != null
                && this.currentFollowObject.BaseDataModel.Guid == newFollowObject.Guid)
            {
                return false;
            }

            // check if we are checking a kid node
            bool myselfInHierarchy = false;
            List<Guid> path = new List<Guid> { this.BaseDataModel.Guid };
            IPositionableDataModel model = newFollowObject.Parent;
            while (model != null)
            {
                // Example: this is A and candidate B has Parent A; path is [A], the first model is
                // A, so the result is false and no cycle is made.
                if (path.Contains(model.Guid))
                {
                    myselfInHierarchy = true;
                    break;
                }

                path.Add(model.Guid);
                if (model is IAimableDataModel)
                {
                    model = ((IAimableDataModel)model).AimParentTransform;
                }
                else
                {
                    model = model.Parent;
                }
            }

            // Reaching a node with no next link means no cycle, so the action is allowed.
            return !myselfInHierarchy;
        }

        /// <summary>
        /// Parents this object to the selection and moves it onto the selection's world matrix.
        /// </summary>
        private void HandleMateToObject()
        {
            IPositionableDataModel thisDataModel = this.BaseDataModel as IPositionableDataModel;
            if (this.selectedFollowableObject != null && thisDataModel != null)
            {
                // Repeats the self check because the handler can be reached without CanExecute.
                if (thisDataModel.Guid == this.selectedFollowableObject.BaseDataModel.Guid)
                {
                    return;
                }

                // The target's world matrix is read before reparenting, so it is the target's
                // placement at that moment.
                Matrix34 worldMatrix =
                    (this.selectedFollowableObject.BaseDataModel as IPositionableDataModel).GetWorldMatrix();
                // All three changes form one composite command.
                using (this.changer.BeginCompositeCommand())
                {
                    this.changer.ChangeProperty(thisDataModel, "Parent", this.selectedFollowableObject.BaseDataModel);
                    this.changer.ChangeProperty(
                        thisDataModel,
                        "ParentTransformType",
                        PositionableHierarchyType.MateTo);
                    // Applied after the parent and type change, so the object snaps onto the
                    // target's world matrix under MateTo.
                    this.positionChanger.ChangeWorldPosition(thisDataModel, worldMatrix);
                }
            }
        }

        /// <summary>
        /// Parents this object to the selection with CompleteTransform and keeps its own world
        /// placement.
        /// </summary>
        private void HandleFollowObject()
        {
            IPositionableDataModel thisDataModel = this.BaseDataModel as IPositionableDataModel;
            if (this.selectedFollowableObject != null && thisDataModel != null)
            {
                if (thisDataModel.Guid == this.selectedFollowableObject.BaseDataModel.Guid)
                {
                    return;
                }

                using (this.changer.BeginCompositeCommand())
                {
                    // Read inside the composite but before the Parent change, so it holds the
                    // placement before reparenting.
                    Matrix34 worldMatrix = thisDataModel.GetWorldMatrix();
                    this.changer.ChangeProperty(thisDataModel, "Parent", this.selectedFollowableObject.BaseDataModel);
                    this.changer.ChangeProperty(
                        thisDataModel,
                        "ParentTransformType",
                        PositionableHierarchyType.CompleteTransform);
                    // Restores the captured world matrix, so the new parent does not visibly move
                    // the object.
                    this.positionChanger.ChangeWorldPosition(thisDataModel, worldMatrix);
                }
            }
        }

        /// <summary>
        /// Removes the parent and keeps the object where it is in the world.
        /// </summary>
        private void HandleClearFollowObject()
        {
            IPositionableDataModel thisDataModel = this.BaseDataModel as IPositionableDataModel;
            if (thisDataModel != null)
            {
                using (this.changer.BeginCompositeCommand())
                {
                    Matrix34 worldMatrix = thisDataModel.GetWorldMatrix();
                    this.changer.ChangeProperty(
                        thisDataModel,
                        "Parent",
                        (IPositionableDataModel)null);
                    // MateTo is reset because it is missing from PositionableHierarchyTypes and
                    // only a mate sets it.
                    if (thisDataModel.ParentTransformType == PositionableHierarchyType.MateTo)
                    {
                        this.changer.ChangeProperty(
                            thisDataModel,
                            "ParentTransformType",
                            PositionableHierarchyType.CompleteTransform);
                    }

                    // Re-applies the pre-clear world matrix, now with no parent.
                    this.positionChanger.ChangeWorldPosition(thisDataModel, worldMatrix);
                }
            }
        }

        /// <summary>
        /// Aim counterpart of CanFollowObject; this model must be aimable and the target
        /// positionable.
        /// </summary>
        private bool CanAimFollowObject()
        {
            if (this.selectedAimFollowableObject == null)
            {
                return false;
            }

            if (!(this.selectedAimFollowableObject.BaseDataModel is IPositionableDataModel targetModel)
                || !(this.BaseDataModel is IAimableDataModel aimableDataModel))
            {
                return false;
            }

            if (targetModel.Guid == this.DataModel.Guid)
            {
                return false;
            }

            if (this.currentAimFollowObject != null && this.currentAimFollowObject.BaseDataModel != null
                && this.currentAimFollowObject.BaseDataModel.Guid == targetModel.Guid)
            {
                return false;
            }

            // check if we are checking a kid node
            bool myselfInHierarchy = false;
            List<Guid> path = new List<Guid> { this.BaseDataModel.Guid };
            // The walk starts at the target's aim parent when the target is aimable, otherwise at
            // its parent. Each step follows the same rule and stops on any repeated Guid.
            IPositionableDataModel model = targetModel is IAimableDataModel
                                               ? ((IAimableDataModel)targetModel).AimParentTransform
                                               : targetModel.Parent;
            while (model != null)
            {
                if (path.Contains(model.Guid))
                {
                    myselfInHierarchy = true;
                    break;
                }

                path.Add(model.Guid);
                model = model is IAimableDataModel
                            ? ((IAimableDataModel)model).AimParentTransform
                            : model.Parent;
            }

            return !myselfInHierarchy;
        }

        /// <summary>
        /// Links this object's aim target to the selection and keeps the aim target where it was.
        /// </summary>
        private void HandleAimFollowObject()
        {
            IAimableDataModel aimableDataModel = this.BaseDataModel as IAimableDataModel;
            if (this.selectedAimFollowableObject != null && aimableDataModel != null)
            {
                if (aimableDataModel.Guid == this.selectedAimFollowableObject.BaseDataModel.Guid)
                {
                    return;
                }

                using (this.changer.BeginCompositeCommand())
                {
                    // The aim target matrix is captured before relinking and restored afterwards.
                    Matrix34 worldMatrix = aimableDataModel.GetAimTargetMatrix();
                    this.changer.ChangeProperty(
                        aimableDataModel,
                        "AimParentTransform",
                        this.selectedAimFollowableObject.BaseDataModel);
                    this.positionChanger.ChangeAimTargetPosition(aimableDataModel, worldMatrix);
                }
            }
        }

        /// <summary>
        /// Clears the aim link and restores the aim target's previous matrix, so it stays in place.
        /// </summary>
        private void HandleClearAimFollowObject()
        {
            IAimableDataModel aimableDataModel = this.BaseDataModel as IAimableDataModel;
            if (aimableDataModel != null)
            {
                using (this.changer.BeginCompositeCommand())
                {
                    Matrix34 worldMatrix = aimableDataModel.GetAimTargetMatrix();
                    this.changer.ChangeProperty(
                        aimableDataModel,
                        "AimParentTransform",
                        (IPositionableDataModel)null);
                    this.positionChanger.ChangeAimTargetPosition(aimableDataModel, worldMatrix);
                }
            }
        }

        /// <summary>
        /// Turns model property changes into changes of this view model's derived properties.
        /// </summary>
        private void PositionablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When raised on another thread it re-queues itself on the dispatcher and returns; the
            // real work runs later, asynchronously.
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new PropertyChangedDelegate(this.PositionablePropertyChanged), sender, e);
                return;
            }

            this.Dispatcher?.VerifyAccess();

            // Position feeds both Transform and PivotTransform, so both groups are raised.
            if (e.PropertyName == "Position")
            {
                this.RaisePropertyChanged("Transform");
                this.RaisePropertyChanged("Position");
                this.RaisePropertyChanged("Rotation");
                this.RaisePropertyChanged("Scale");
                this.RaisePropertyChanged("OverallScale");
                this.RaisePropertyChanged("PivotTransform");
                this.RaisePropertyChanged("PivotPosition");
                this.RaisePropertyChanged("PivotRotation");
                this.RaisePropertyChanged("PivotScale");
                this.RaisePropertyChanged("PivotOverallScale");
            }
            else if (e.PropertyName == "MeshOffset")
            {
                this.RaisePropertyChanged("Transform");
                this.RaisePropertyChanged("Position");
                this.RaisePropertyChanged("Rotation");
                this.RaisePropertyChanged("Scale");
                this.RaisePropertyChanged("OverallScale");
            }
            else if (e.PropertyName == "ParentTransformType")
            {
                this.RaisePropertyChanged("SelectedPositionableHierarchyType");
            }
            else if (e.PropertyName == "Parent")
            {
                if (this.BaseDataModel is IPositionableDataModel baseDm)
                {
                    if (baseDm.Parent == null)
                    {
                        this.CurrentFollowObject = null;
                    }
                    else
                    {
                        // Finds the view model by reference to the model's Parent. It is null if
                        // the parent is not among the available objects.
                        this.CurrentFollowObject = this.AvailableFollowableObjects.FirstOrDefault(
                            vm => vm.BaseDataModel == baseDm.Parent);
                    }
                }
            }
            else if (e.PropertyName == "AimParentTransform")
            {
                if (this.BaseDataModel is IAimableDataModel baseDm)
                {
                    if (baseDm.AimParentTransform == null)
                    {
                        this.CurrentAimFollowObject = null;
                    }
                    else
                    {
                        // Same lookup for the aim parent; no match clears the current aim object.
                        this.CurrentAimFollowObject = this.AvailableFollowableObjects.FirstOrDefault(
                            vm => vm.BaseDataModel == baseDm.AimParentTransform);
                    }
                }
            }
        }

        /// <summary>
        /// The list is filtered on each read, so raising the change is enough to refresh the
        /// binding.
        /// </summary>
        private void OnAvailableFollowableViewModelsChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged("AvailableFollowableObjects");
        }
    }
}
