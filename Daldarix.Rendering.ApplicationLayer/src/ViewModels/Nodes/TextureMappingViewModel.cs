/*
 * Lets the user edit how textures are projected onto a part's mesh, using the part's MeshSettings
 * as the only stored state. Each edit clones MeshSettings or its mapping set, changes the clone
 * and writes it back through changer.ChangeProperty. NodePropertyChanged reacts to that
 * MeshSettings change by working out the selected mode again and re-raising the transform
 * properties. Position, Rotation, Scale and OverallScale are views onto the inverse
 * texture-generation transform of a procedural mapping, and read as Identity when there is none.
 * Mode switches, fit presets and world scale rewrite that transform; ApplyDispDens stores a
 * pending maximum edge length in a long job and waits for a viewport frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.LocalizationResources.EnumResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    [Obfuscation(Exclude = true)]
    public class TextureMappingViewModel : BaseDataModelViewModel<IInventoryPartDataModel>
    {
        /// <summary>
        /// Used only to read the current camera's view matrix when building or refreshing a
        /// perspective mapping.
        /// </summary>
        private readonly DocumentViewModel documentViewModel = null;
        /// <summary>
        /// Supplies the fit-to-part transform for every mode except Planar, which FitToPart
        /// computes itself from the mesh bounding box.
        /// </summary>
        private readonly ITextureCoordinateMappingTransformHelpers transformHelpers = null;

        public bool DisplacementIsEnabled { get; set; } = true;

        /// <summary>
        /// The selectable modes in display order. Entries are looked up by Mode with
        /// FirstOrDefault, so each Mode appears once; the UV entry's IsSupported flag is recomputed
        /// for each part in the DataModel setter.
        /// </summary>
        public List<TextureMappingMode> TextureMappingModes { get; } = new List<TextureMappingMode>
        {
            new TextureMappingMode
                {Name = EnumResource.MappingModes_UV, Mode = Daldarix.Common.AppFramework.Modes.MappingModes.UV},
            new TextureMappingMode
                {Name = EnumResource.MappingModes_Box, Mode = Daldarix.Common.AppFramework.Modes.MappingModes.Box},
            new TextureMappingMode
            {
                Name = EnumResource.MappingModes_Planar,
                Mode = Daldarix.Common.AppFramework.Modes.MappingModes.Planar
            },
            new TextureMappingMode
            {
                Name = EnumResource.MappingModes_Spherical,
                Mode = Daldarix.Common.AppFramework.Modes.MappingModes.Spherical
            },
            new TextureMappingMode
            {
                Name = EnumResource.MappingModes_Radial,
                Mode = Daldarix.Common.AppFramework.Modes.MappingModes.Radial
            },
            new TextureMappingMode
            {
                Name = EnumResource.MappingModes_Cylindrical,
                Mode = Daldarix.Common.AppFramework.Modes.MappingModes.Cylindrical
            },
            new TextureMappingMode
            {
                Name = EnumResource.MappingModes_Perspective,
                Mode = Daldarix.Common.AppFramework.Modes.MappingModes.Perspective
            }
        };
        /// <summary>
        /// Runs the ApplyDispDens work as a long job; _progressManager reports its progress.
        /// </summary>
        private readonly ILongJobManager _longJobManager;

        private readonly IProgressManager _progressManager;

        /// <summary>
        /// Backing field for CurTextMapMode. UpdateTextureMappingMode writes it directly, which
        /// avoids the setter's side effect of building and storing a new mapping.
        /// </summary>
        private TextureMappingMode curTextMapMode = null;
        /// <summary>
        /// While true, the CurTextMapMode setter only records the selection and does not write a
        /// new mapping to the model; UpdateTextureMappingMode sets it around its sync from model to
        /// selection.
        /// </summary>
        private bool internalUpdate = false;
        private bool autoFitToPart = true;
        /// <summary>
        /// Pending edge length edited in the UI. It only reaches the model when ApplyDispDens runs,
        /// and MaxMeshEdgeLengthChanged compares the two.
        /// </summary>
        private float? _maxMeshEdgeLength = null;

        /// <summary>
        /// Viewport found during ApplyDispDens. frameDone is set by its FrameReady handler and
        /// reset in the job's completion callback.
        /// </summary>
        private ViewportViewModel _viewportViewModel;
        private bool frameDone;

        /// <summary>
        /// Keeps the dependencies this class uses directly and passes the rest to the base view
        /// model.
        /// </summary>
        public TextureMappingViewModel(
            IUiChanger changer,
            DocumentViewModel documentViewModel,
            ITextureCoordinateMappingTransformHelpers transformHelpers,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider,
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUserSettings userSettings,
            IAnimationAssetAccessor animationAssetAccessor,
            IUiPositionChanger positionChanger,
            IDeveloperSettings developerSettings,
            IComposerProductSettings productSettings,
            ILongJobManager longJobManager,
            IProgressManager progressManager)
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
            this.documentViewModel = documentViewModel;
            this.transformHelpers = transformHelpers;
            _longJobManager = longJobManager;
            _progressManager = progressManager;
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so only the
        /// current part's changes reach NodePropertyChanged. It then syncs the mode selection, UV
        /// availability and pending edge length from the new part.
        /// </summary>
        public override IInventoryPartDataModel DataModel
        {
            set
            {
                // Unsubscribing before base.DataModel is replaced is needed; otherwise the old
                // part would keep pushing its changes into this view model.
                if (DataModel != null)
                {
                    DataModel.PropertyChanged -= NodePropertyChanged;
                }

                base.DataModel = value;

                if (DataModel != null)
                {
                    DataModel.PropertyChanged += NodePropertyChanged;
                    UpdateTextureMappingMode();
                }
                else
                {
                    // A null model leaves UV support, the selection and the pending edge length as
                    // they were.
                    return;
                }

                var mesh = animationAssetAccessor.GetAsset(DataModel) as IMeshWrapper;
                var optionUv = TextureMappingModes.FirstOrDefault(
                    x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.UV);
                if (optionUv != null)
                {
                    // UV is only offered when the part's mesh carries its own texture coordinates.
                    optionUv.IsSupported = mesh != null && mesh.Mesh.HasAnyTextureCoordinates;
                }

                // A missing mapping reads as UV in UpdateTextureMappingMode. If the mesh has no
                // coordinates, the public setter switches to Box, which stores a Box mapping with
                // an identity transform and fits it to the part when AutoFitToPart is on, because
                // the old mapping was not procedural.
                if (curTextMapMode.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.UV)
                {
                    if (mesh == null || !mesh.Mesh.HasAnyTextureCoordinates)
                    {
                        CurTextMapMode = TextureMappingModes.FirstOrDefault(
                            x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Box);
                    }
                }

                // The public setter also raises MaxMeshEdgeLengthChanged, which is now false
                // because the pending value equals the model's.
                MaxMeshEdgeLength = value.MeshSettings.MaxMeshEdgeLength;

                // Makes bindings read the list again so the changed UV IsSupported flag is shown.
                RaisePropertyChanged("TextureMappingModes");
            }
        }

        /// <summary>
        /// Supplies the part's world matrix for perspective mappings; when null,
        /// GetCurrentPerspectiveMatrix uses identity.
        /// </summary>
        public IPartInstanceDataModel PartInstanceDataModel { get; set; }

        /// <summary>
        /// Handlers may run off the UI thread, so the call is queued back onto the dispatcher with
        /// BeginInvoke and handled there later. Only MeshSettings is acted on, because mappings and
        /// the edge length both live inside it.
        /// </summary>
        void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedDelegate(NodePropertyChanged), sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

            if (e.PropertyName == "MeshSettings")
            {
                UpdateTextureMappingMode();
                RaisePropertyChanged("Position");
                RaisePropertyChanged("Rotation");
                RaisePropertyChanged("Scale");
                RaisePropertyChanged("OverallScale");
                // Writes the field directly, so any unapplied edge length typed by the user is
                // replaced by the model's value.
                _maxMeshEdgeLength = DataModel.MeshSettings.MaxMeshEdgeLength;
                RaisePropertyChanged("MaxMeshEdgeLength");
                RaisePropertyChanged("MaxMeshEdgeLengthChanged");
            }
        }

        public TextureMappingMode CurTextMapMode
        {
            get { return curTextMapMode; }
            set
            {
                // Compared by reference; picking the same list entry again does nothing.
                if (curTextMapMode == value)
                {
                    return;
                }

                // The mapping change and any fit that follows are grouped in one composite
                // command.
                using (changer.BeginCompositeCommand())
                {
                    curTextMapMode = value;
                    if (!internalUpdate)
                    {
                        // The transform of a procedural old mapping carries over to the new mode.
                        // For example, switching from Box to Cylindrical keeps the placement,
                        // while switching from UV starts from Identity.
                        var oldMapping = TextureMapping;
                        Matrix34 oldTransform = Matrix34.Identity;
                        var oldMappingProcedural = oldMapping as TextureCoordinateMappingProcedural;
                        if (oldMappingProcedural != null)
                        {
                            oldTransform = oldMappingProcedural.TexGenTransform;
                        }

                        var newMapping = GetTextureCoordinateMapping(curTextMapMode.Mode, oldTransform);
                        TextureMapping = newMapping;

                        // Auto-fit only happens when there was no procedural transform to keep, so
                        // moving between procedural modes does not discard the user's placement.
                        if (autoFitToPart && oldMappingProcedural == null)
                        {
                            FitToPart();
                        }
                    }
                }

                this.RaiseThisPropertyChanged();
                RaisePropertyChanged("IsMappingTransformEditable");
            }
        }

        /// <summary>
        /// False for UV, where there is no mapping, and for perspective, whose 4x4 camera-based
        /// transform is only refreshed through FitToView.
        /// </summary>
        public bool IsMappingTransformEditable
        {
            get
            {
                var textureCoordinateMapping = TextureMapping;
                return textureCoordinateMapping != null &&
                       !(textureCoordinateMapping is TextureCoordinateMappingPerspective);
            }
        }

        public bool AutoFitToPart
        {
            get { return autoFitToPart; }
            set
            {
                autoFitToPart = value;
                this.RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// The setter clones MeshSettings and does not change the model's instance in place. The
        /// change goes through changer, which also makes the model raise the MeshSettings change
        /// that NodePropertyChanged handles.
        /// </summary>
        public ITextureCoordinateMappingSet MappingSet
        {
            get
            {
                return DataModel.MeshSettings.ITextureCoordinateMappingSet;
            }

            set
            {
                MeshSettings ms = (DataModel.MeshSettings as MeshSettings).Clone() as MeshSettings;
                ms.ITextureCoordinateMappingSet = value;
                changer.ChangeProperty(DataModel, "MeshSettings", ms);
            }
        }

        /// <summary>
        /// The getter reads only the diffuse channel. The setter puts the same mapping into every
        /// channel, or clears them all when given null (UV), so every channel stays in step with
        /// the diffuse one.
        /// </summary>
        public TextureCoordinateMapping TextureMapping
        {
            get
            {
                return MappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];
            }

            set
            {
                ITextureCoordinateMappingSet mappingSet = MappingSet.Clone() as ITextureCoordinateMappingSet;
                mappingSet.ClearMappings();
                if (value != null)
                {
                    mappingSet.AddMappingToAllChannels(value);
                }
                MappingSet = mappingSet;
            }
        }

        /// <summary>
        /// Works on a clone of the current mapping. A non-procedural mapping such as perspective is
        /// left unchanged by the setter.
        /// </summary>
        public Matrix34 TextureGenTransform
        {
            get
            {
                var texMapProcedural = TextureMapping as TextureCoordinateMappingProcedural;
                if (texMapProcedural != null)
                {
                    return texMapProcedural.TexGenTransform;
                }
                return Matrix34.Identity;
            }
            set
            {
                var mapping = TextureMapping.Clone() as TextureCoordinateMapping;
                if (mapping is TextureCoordinateMappingProcedural)
                {
                    (mapping as TextureCoordinateMappingProcedural).TexGenTransform = value;
                    TextureMapping = mapping;
                }
            }
        }

        /// <summary>
        /// The transform that Position, Rotation, Scale, FitToPart and the planar presets edit. Its
        /// rows A, B and C are the texture axes and D is the origin; the setter ignores a missing
        /// or non-procedural mapping.
        /// </summary>
        public Matrix34 TextureGenTransformInverse
        {
            get
            {
                var texMapProcedural = TextureMapping as TextureCoordinateMappingProcedural;
                if (texMapProcedural != null)
                {
                    return texMapProcedural.TexGenTransformInverse;
                }
                return Matrix34.Identity;
            }
            set
            {
                if (TextureMapping == null)
                {
                    return;
                }

                var oldMapping = TextureMapping.Clone() as TextureCoordinateMapping;
                if (oldMapping is TextureCoordinateMappingProcedural)
                {
                    (oldMapping as TextureCoordinateMappingProcedural).TexGenTransformInverse = value;
                    TextureMapping = oldMapping;
                }
            }
        }

        /// <summary>
        /// Picks the list entry that matches the stored mapping's type: a null mapping selects UV,
        /// and an unknown type leaves the selection unchanged. It raises CurTextMapMode itself,
        /// because it writes the backing field rather than the property.
        /// </summary>
        public void UpdateTextureMappingMode()
        {
            Dispatcher?.VerifyAccess();

            internalUpdate = true;

            var mapping = TextureMapping;
            if (mapping is TextureCoordinateMappingBox)
            {
                curTextMapMode =
                    TextureMappingModes.FirstOrDefault(
                        x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Box);
                RaisePropertyChanged("CurTextMapMode");
            }
            else if (mapping is TextureCoordinateMappingCylinder)
            {
                curTextMapMode =
                    TextureMappingModes.FirstOrDefault(
                        x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Cylindrical);
                RaisePropertyChanged("CurTextMapMode");
            }
            else if (mapping is TextureCoordinateMappingOrtho)
            {
                curTextMapMode =
                    TextureMappingModes.FirstOrDefault(
                        x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Planar);
                RaisePropertyChanged("CurTextMapMode");
            }
            else if (mapping is TextureCoordinateMappingPerspective)
            {
                curTextMapMode =
                    TextureMappingModes.FirstOrDefault(
                        x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Perspective);
                RaisePropertyChanged("CurTextMapMode");
            }
            else if (mapping is TextureCoordinateMappingRadial)
            {
                curTextMapMode =
                    TextureMappingModes.FirstOrDefault(
                        x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Radial);
                RaisePropertyChanged("CurTextMapMode");
            }
            else if (mapping is TextureCoordinateMappingSphere)
            {
                curTextMapMode =
                    TextureMappingModes.FirstOrDefault(
                        x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Spherical);
                RaisePropertyChanged("CurTextMapMode");
            }
            else if (mapping == null)
            {
                curTextMapMode =
                    TextureMappingModes.FirstOrDefault(
                        x => x.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.UV);
                RaisePropertyChanged("CurTextMapMode");
            }

            internalUpdate = false;
        }

        /// <summary>
        /// Builds a fresh mapping for the requested mode from the given transform. UV yields null,
        /// which the TextureMapping setter stores as no mapping in any channel; Perspective ignores
        /// the transform and takes one from the current camera.
        /// </summary>
        public TextureCoordinateMapping GetTextureCoordinateMapping(
            Daldarix.Common.AppFramework.Modes.MappingModes mappingMode, Matrix34 transform)
        {
            Dispatcher?.VerifyAccess();

            if (mappingMode == Daldarix.Common.AppFramework.Modes.MappingModes.UV)
            {
                return null;
            }

            if (mappingMode == Daldarix.Common.AppFramework.Modes.MappingModes.Box)
            {
                return new TextureCoordinateMappingBox(transform);
            }

            if (mappingMode == Daldarix.Common.AppFramework.Modes.MappingModes.Cylindrical)
            {
                return new TextureCoordinateMappingCylinder(transform);
            }

            if (mappingMode == Daldarix.Common.AppFramework.Modes.MappingModes.Planar)
            {
                return new TextureCoordinateMappingOrtho(transform);
            }

            if (mappingMode == Daldarix.Common.AppFramework.Modes.MappingModes.Perspective)
            {
                return new TextureCoordinateMappingPerspective(GetCurrentPerspectiveMatrix());
            }

            if (mappingMode == Daldarix.Common.AppFramework.Modes.MappingModes.Radial)
            {
                return new TextureCoordinateMappingRadial(transform);
            }

            if (mappingMode == Daldarix.Common.AppFramework.Modes.MappingModes.Spherical)
            {
                return new TextureCoordinateMappingSphere(transform);
            }

            return null;
        }

        /// <summary>
        /// Reads and writes the origin row D of the inverse transform and leaves the axis rows
        /// alone.
        /// </summary>
        public Float3 Position
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return TextureGenTransformInverse.D;
            }
            set
            {
                Dispatcher?.VerifyAccess();

                var textureGenTransformInverse = TextureGenTransformInverse;
                textureGenTransformInverse.D = value;
                TextureGenTransformInverse = textureGenTransformInverse;
            }
        }

        /// <summary>
        /// Euler angles in YXZ order, converted from radians to degrees; for example, pi/2 reads as
        /// 90.
        /// </summary>
        public Float3 Rotation
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return Matrix34.FactorYXZ(TextureGenTransformInverse) *
                       new Float3(180.0 / Math.PI, 180.0 / Math.PI, 180.0 / Math.PI);
            }
            set
            {
                Dispatcher?.VerifyAccess();

                var textureGenTransformInverse = TextureGenTransformInverse;
                // Only the difference between the requested and current angles is applied; for
                // example, going from (0,30,0) to (0,45,0) rotates by 15 degrees about Y.
                Float3 delta = (value - Rotation) * new Float3(Math.PI / 180.0, Math.PI / 180.0, Math.PI / 180.0);
                Matrix34 rot = Matrix34.RotationYawPitchRoll(delta.Y, delta.X, delta.Z);
                Matrix34 trans = Matrix34.Translation(textureGenTransformInverse.d);
                // The rotation is sandwiched between translations to and from the transform's
                // origin, so Position is unchanged by a rotation.
                Matrix34 untrans = Matrix34.Translation(-textureGenTransformInverse.d);

                TextureGenTransformInverse = textureGenTransformInverse * untrans * rot * trans;
            }
        }

        /// <summary>
        /// Each component is the length of one axis row, so it reads as non-negative even after a
        /// negative value was set.
        /// </summary>
        public Float3 Scale
        {
            get
            {
                Dispatcher?.VerifyAccess();

                var textureGenTransformInverse = TextureGenTransformInverse;
                return new Float3(
                    textureGenTransformInverse.A.Magnitude(),
                    textureGenTransformInverse.B.Magnitude(),
                    textureGenTransformInverse.C.Magnitude());
            }
            set
            {
                Dispatcher?.VerifyAccess();

                // Each component keeps its sign but gets a magnitude of at least 0.001, so no axis
                // collapses to zero; for example, 0 becomes 0.001 and -0.0002 becomes -0.001.
                value = new Float3(
                    (Math.Sign(value.X) >= 0) ? Math.Max(Math.Abs(value.X), 0.001) : -Math.Max(Math.Abs(value.X), 0.001),
                    (Math.Sign(value.Y) >= 0) ? Math.Max(Math.Abs(value.Y), 0.001) : -Math.Max(Math.Abs(value.Y), 0.001),
                    (Math.Sign(value.Z) >= 0) ? Math.Max(Math.Abs(value.Z), 0.001) : -Math.Max(Math.Abs(value.Z), 0.001)
                );
                // Per-axis ratio to the current lengths. For example, current (2,2,2) and
                // requested (4,1,2) give (2,0.5,1), which then scales the axis rows; a negative
                // ratio flips that axis.
                var deltaScale = value / Scale;
                TextureGenTransformInverse = Matrix34.Scale(deltaScale) * TextureGenTransformInverse;
            }
        }

        /// <summary>
        /// Mean of the absolute axis scales; for example, (1,2,3) gives 2.
        /// </summary>
        public double OverallScale
        {
            get
            {
                var scale = Scale;
                return (Math.Abs(scale.X) + Math.Abs(scale.Y) + Math.Abs(scale.Z)) / 3f;
            }
            set
            {
                value = Math.Max(value, 0.001);
                var oldScale = Scale;
                double oldOverallScale = OverallScale;
                // Rescales all axes by the same factor, so their proportions are kept; for
                // example, (1,2,3) with an overall value of 2 becomes (2,4,6) when 4 is set.
                Float3 newScale = new Float3(oldScale.X * value / oldOverallScale, oldScale.Y * value / oldOverallScale,
                    oldScale.Z * value / oldOverallScale);
                Scale = newScale;
            }
        }

        /// <summary>
        /// Planar mode centres the transform on the mesh bounding box and keeps the current axis
        /// directions. Each axis length becomes the box's radius along that direction. All other
        /// modes take their transform from transformHelpers.
        /// </summary>
        public void FitToPart()
        {
            if (CurTextMapMode.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Planar)
            {
                IMeshWrapper asset = animationAssetAccessor.GetAsset(DataModel) as IMeshWrapper;

                if (asset == null)
                {
                    return;
                }

                AxisAlignedBoundingBox box = asset.BoundingBox;
                // The expansion gives each box extent a positive size, so a part that is flat
                // along one axis still gets a non-zero axis length.
                box.ExpandBy(0.001f);

                // The translation puts the box centre into D; the A, B and C rows are overwritten
                // below.
                var matrix = Matrix34.Translation(box.GetCenter());
                var currentMatrix = TextureGenTransformInverse;

                matrix.A = currentMatrix.A.Normalize() * box.CalculateAxialRadius(currentMatrix.A.Normalize());
                matrix.B = currentMatrix.B.Normalize() * box.CalculateAxialRadius(currentMatrix.B.Normalize());
                matrix.C = currentMatrix.C.Normalize() * box.CalculateAxialRadius(currentMatrix.C.Normalize());

                TextureGenTransformInverse = matrix;
            }
            else
            {
                var transform = transformHelpers.GetFitToPartTransform(DataModel);
                TextureGenTransformInverse = transform;
            }
        }

        /// <summary>
        /// Planar keeps the axis directions but gives them unit length and puts the origin at zero.
        /// Other modes reset to Identity, which also drops any rotation.
        /// </summary>
        public void SetToWorldScale()
        {
            if (CurTextMapMode.Mode == Daldarix.Common.AppFramework.Modes.MappingModes.Planar)
            {
                Matrix34 matrix = Matrix34.Identity;
                matrix.A = TextureGenTransformInverse.A.Normalize();
                matrix.B = TextureGenTransformInverse.B.Normalize();
                matrix.C = TextureGenTransformInverse.C.Normalize();
                TextureGenTransformInverse = matrix;
            }
            else
            {
                TextureGenTransformInverse = Matrix34.Identity;
            }
        }

        /// <summary>
        /// Combines the part's world matrix with the camera view matrix, so the projection follows
        /// what the camera currently sees of this part.
        /// </summary>
        private Matrix44 GetCurrentPerspectiveMatrix()
        {
            Matrix44 viewMatrix = documentViewModel.CurrentCamera.ViewMatrix;
            Matrix34 worldMatrix = Matrix34.Identity;

            if (PartInstanceDataModel != null)
            {
                worldMatrix = PartInstanceDataModel.GetWorldMatrix();
            }

            return Matrix44.Multiply(worldMatrix.ToMatrix44(), viewMatrix);
        }

        /// <summary>
        /// Refreshes a perspective mapping from the current camera; in any other mode it does
        /// nothing.
        /// </summary>
        public void FitToView()
        {
            TextureCoordinateMapping mapping = TextureMapping;
            if (mapping is TextureCoordinateMappingPerspective)
            {
                TextureCoordinateMappingPerspective mapperspective = mapping.Clone() as TextureCoordinateMappingPerspective;
                mapperspective.TexgenTransform = GetCurrentPerspectiveMatrix();
                TextureMapping = mapperspective;
            }
        }

        /// <summary>
        /// Replaces the current mapping with a new orthographic one, whatever the current mode.
        /// Here A is Z and C is -Y, so B = C x A comes out as -X.
        /// </summary>
        public void PlanarMappingX()
        {
            TextureCoordinateMappingOrtho ortho = new TextureCoordinateMappingOrtho();
            Matrix34 current = Matrix34.Identity;
            current.A = Float3.ZAxis;
            current.C = -Float3.YAxis;
            current.B = Float3.Cross(current.C, current.A);
            ortho.TexGenTransformInverse = current;

            TextureMapping = ortho;

            if (autoFitToPart)
            {
                FitToPart();
            }
        }

        /// <summary>
        /// A is X and C is Z, so B = C x A comes out as Y.
        /// </summary>
        public void PlanarMappingY()
        {
            TextureCoordinateMappingOrtho ortho = new TextureCoordinateMappingOrtho();
            Matrix34 current = Matrix34.Identity;
            current.A = Float3.XAxis;
            current.C = Float3.ZAxis;
            current.B = Float3.Cross(current.C, current.A);
            ortho.TexGenTransformInverse = current;

            TextureMapping = ortho;

            if (autoFitToPart)
            {
                FitToPart();
            }
        }

        /// <summary>
        /// A is X and C is -Y, so B = C x A comes out as Z.
        /// </summary>
        public void PlanarMappingZ()
        {
            TextureCoordinateMappingOrtho ortho = new TextureCoordinateMappingOrtho();
            Matrix34 current = Matrix34.Identity;
            current.A = Float3.XAxis;
            current.C = -Float3.YAxis;
            current.B = Float3.Cross(current.C, current.A);
            ortho.TexGenTransformInverse = current;

            TextureMapping = ortho;

            if (autoFitToPart)
            {
                FitToPart();
            }
        }

        /// <summary>
        /// These expander states pass straight through to the user settings, so they persist beyond
        /// this view model.
        /// </summary>
        public bool ModelTabTextureMappingTransformExpanded
        {
            get { return userSettings.ModelTabTextureMappingTransformExpanded; }

            set { userSettings.ModelTabTextureMappingTransformExpanded = value; }
        }

        public bool TextureMappingTabTextureMappingExpanded
        {
            get { return userSettings.TextureMappingTabTextureMappingExpanded; }

            set { userSettings.TextureMappingTabTextureMappingExpanded = value; }
        }

        public bool TextureMappingTabDisplacementExpanded
        {
            get { return userSettings.TextureMappingTabDisplacementExpanded; }

            set { userSettings.TextureMappingTabDisplacementExpanded = value; }
        }

        /// <summary>
        /// Setting this only stores the pending value and refreshes MaxMeshEdgeLengthChanged; the
        /// model changes when ApplyDispDens runs.
        /// </summary>
        public float? MaxMeshEdgeLength
        {
            get { return _maxMeshEdgeLength; }
            set
            {
                _maxMeshEdgeLength = value;
                RaisePropertyChanged("MaxMeshEdgeLengthChanged");
            }
        }

        /// <summary>
        /// The first delegate runs as the long job: it writes the pending edge length into a cloned
        /// MeshSettings, then polls every 100 ms until a viewport frame has been reported ready.
        /// When no viewport view model is available, it returns without waiting. The second
        /// delegate unsubscribes and clears frameDone, so the next call waits for a new frame.
        /// </summary>
        public void ApplyDispDens()
        {
            Dispatcher?.VerifyAccess();

            _longJobManager.RunLongJob(() =>
                {
                    using (var job = _progressManager.CreateJob(NodePropertiesResource.TMVM_Calc_Displacement_Density_Progress))
                    {
                        job.SetIsIndeterminate(true);
                        // The progress job is set to indeterminate, so the task's 0.5 weight has
                        // no visible fraction.
                        using (var task = job.CreateTask(0.5f))
                        {
                            MeshSettings ms = (DataModel.MeshSettings as MeshSettings).Clone() as MeshSettings;
                            ms.MaxMeshEdgeLength = _maxMeshEdgeLength;
                            changer.ChangeProperty(DataModel, "MeshSettings", ms);

                            var vpc = currentViewportContextProvider.FindVisibleViewportViewContext();
                            if (vpc != null)
                            {
                                _viewportViewModel = vpc.Get<ViewportViewModel>();
                            }
                            if (_viewportViewModel == null)
                            {
                                return;
                            }
                            _viewportViewModel.FrameReady += ViewportViewModelOnFrameReady;
                            while (!frameDone)
                            {
                                Thread.Sleep(100);
                            }
                        }
                    }
                },
                () =>
                {
                    if (_viewportViewModel != null)
                    {
                        _viewportViewModel.FrameReady -= ViewportViewModelOnFrameReady;
                    }
                    frameDone = false;
                });
        }

        /// <summary>
        /// Only flips the flag that the polling loop in ApplyDispDens watches.
        /// </summary>
        private void ViewportViewModelOnFrameReady(object sender, FrameReadyEventArgs e)
        {
            Dispatcher?.VerifyAccess();

            frameDone = true;
        }

        /// <summary>
        /// True when the pending value differs from the model's. Examples: pending null gives
        /// false; pending 0.5 with no model value gives true; 0.5 against 0.5 gives false, with
        /// FloatingEqual comparing within a tolerance.
        /// </summary>
        public bool MaxMeshEdgeLengthChanged
        {
            get
            {
                if (!_maxMeshEdgeLength.HasValue)
                {
                    return false;
                }

                if (!DataModel.MeshSettings.MaxMeshEdgeLength.HasValue)
                {
                    return true;
                }

                return !_maxMeshEdgeLength.Value.FloatingEqual(DataModel.MeshSettings.MaxMeshEdgeLength.Value);
            }
        }

        #region Commmands

        /// <summary>
        /// Each command is created on first access and cached. The command parameter is ignored and
        /// the matching method is called.
        /// </summary>
        private RelayCommand fitToPartCommand = null;
        public ICommand FitToPartCommand
        {
            get
            {
                return fitToPartCommand ??
                       (fitToPartCommand = new RelayCommand(param => { FitToPart(); }));
            }
        }

        private RelayCommand setWorldScaleCommand = null;
        public ICommand SetWorldScaleCommand
        {
            get
            {
                return setWorldScaleCommand ??
                       (setWorldScaleCommand = new RelayCommand(param => { SetToWorldScale(); }));
            }
        }

        private RelayCommand fitToViewCommand = null;
        public ICommand FitToViewCommand
        {
            get
            {
                return fitToViewCommand ??
                       (fitToViewCommand = new RelayCommand(param => { FitToView(); }));
            }
        }

        private RelayCommand planarMappingXCommand = null;
        public ICommand PlanarMappingXCommand
        {
            get
            {
                return planarMappingXCommand ??
                       (planarMappingXCommand = new RelayCommand(param => { PlanarMappingX(); }));
            }
        }

        private RelayCommand planarMappingYCommand = null;
        public ICommand PlanarMappingYCommand
        {
            get
            {
                return planarMappingYCommand ??
                       (planarMappingYCommand = new RelayCommand(param => { PlanarMappingY(); }));
            }
        }

        private RelayCommand planarMappingZCommand = null;
        public ICommand PlanarMappingZCommand
        {
            get
            {
                return planarMappingZCommand ??
                       (planarMappingZCommand = new RelayCommand(param => { PlanarMappingZ(); }));
            }
        }

        /// <summary>
        /// Unlike the other commands, its getter also checks that it is read on the dispatcher
        /// thread.
        /// </summary>
        private RelayCommand applyDispDensCommand = null;
        public ICommand ApplyDispDensCommand
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return applyDispDensCommand ??
                       (applyDispDensCommand = new RelayCommand(param => { ApplyDispDens(); }));
            }
        }

        #endregion
    }
}
