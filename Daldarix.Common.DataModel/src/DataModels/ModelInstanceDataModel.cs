/*
 * Holds the editable state of one placed model instance: its parts, physics path points,
 * animations, cached collision geometry, import settings, and display flags for shadows,
 * reflection, opacity and turntable, car or prop roles. Most properties store a field and then
 * raise a property-changed notification carrying the property's name. Any change to the part list
 * calls ClearData, which empties the cached vertex, face and collider data so geometry from the
 * old parts is not kept. Changes to the import path go through SetImportFilePath, which writes the
 * path into ImportSettings and re-points the scene-node URIs of each part's imported mesh.
 * DataReferences and LinkReferences expose owned and linked items to the base class, and Clone
 * gives the copy its own collections and cloned sub-objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Daldarix.Common.Asset;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Scene;
using PhysX;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ModelInstanceDataModel : PositionableDataModel, IModelInstanceDataModel, IPhysicsColliderDataModel
    {
        /// <summary>
        /// Mesh vertex positions kept with the instance; ClearData empties this list together with
        /// FaceIndices and ColliderData whenever parts are added, removed or cleared.
        /// </summary>
        public List<Float3> VertexPositions { get; set; } = new List<Float3>();

        /// <summary>
        /// Clone copies this into a new list, so a clone and its original can be edited
        /// independently.
        /// </summary>
        public List<int> FaceIndices { get; set; } = new List<int>();

        /// <summary>
        /// Starts as the identity transform until a caller assigns another.
        /// </summary>
        public Matrix34 DefaultPhysSimStateCarPos { get; set; } = Matrix34.Identity;

        private Float2 groundShadowScale = new Float2(1f, 1f);
        private float groundShadowIntensity = 1f;
        private int groundShadowQuality = -1;
        private bool isTurntable = false;
        private Guid? turntableParentGuid = null;
        private bool isCar = false;
        private bool isProp = false;
        private bool localLightingAndReflection = false;
        private bool reflectInOtherModels = false;
        private bool showInEnvironmentPassesOnly = false;
        private IMeshRefinementData _meshRefinementInfo;
        private IImportSettingsDataModel _importSettings;
        private ModelDrawState modelDrawState = null;
        /// <summary>
        /// Starts as a NullUserPhysics object rather than null, so UserPhysics returns an object
        /// until a caller assigns null; Clone checks for null because the setter accepts it.
        /// </summary>
        private UserPhysics _userPhysics = new NullUserPhysics();
        private float opacity = 1f;

        /// <summary>
        /// Like the other notifying properties here, the setter stores the value and raises the
        /// notification every time, even when the value is unchanged; the name string must match
        /// the property name for listeners to react.
        /// </summary>
        public bool IsTurntable
        {
            get { return isTurntable; }
            set
            {
                isTurntable = value;
                RaiseThisPropertyChanged("IsTurntable");
            }
        }

        public Guid? TurntableParentGuid
        {
            get { return turntableParentGuid; }
            set
            {
                turntableParentGuid = value;
                RaiseThisPropertyChanged("TurntableParentGuid");
            }
        }

        public bool IsCar
        {
            get { return isCar; }
            set
            {
                isCar = value;
                RaiseThisPropertyChanged("IsCar");
            }
        }

        public bool IsProp
        {
            get { return isProp; }
            set
            {
                isProp = value;
                RaiseThisPropertyChanged("IsProp");
            }
        }

        public bool LocalLightingAndReflection
        {
            get { return localLightingAndReflection; }
            set
            {
                localLightingAndReflection = value;
                RaiseThisPropertyChanged("LocalLightingAndReflection");
            }
        }

        public bool ReflectInOtherModels
        {
            get { return reflectInOtherModels; }
            set
            {
                reflectInOtherModels = value;
                RaiseThisPropertyChanged("ReflectInOtherModels");
            }
        }

        public bool ShowInEnvironmentPassesOnly
        {
            get => showInEnvironmentPassesOnly;
            set
            {
                showInEnvironmentPassesOnly = value;
                RaiseThisPropertyChanged("ShowInEnvironmentPassesOnly");
            }
        }

        public Float2 GroundShadowScale
        {
            get => groundShadowScale;
            set
            {
                groundShadowScale = value;
                RaiseThisPropertyChanged("GroundShadowScale");
            }
        }

        public float GroundShadowIntensity
        {
            get => groundShadowIntensity;
            set
            {
                groundShadowIntensity = value;
                RaiseThisPropertyChanged("GroundShadowIntensity");
            }
        }

        public int GroundShadowQuality
        {
            get { return groundShadowQuality; }
            set
            {
                groundShadowQuality = value;
                RaiseThisPropertyChanged("GroundShadowQuality");
            }
        }

        public IMeshRefinementData MeshRefinementInfo
        {
            get => _meshRefinementInfo;

            set
            {
                _meshRefinementInfo = value;
                RaiseThisPropertyChanged("MeshRefinementInfo");
            }
        }

        public UserPhysics UserPhysics
        {
            get => _userPhysics;

            set
            {
                _userPhysics = value;
                RaiseThisPropertyChanged("UserPhysics");
            }
        }

        public float Opacity
        {
            get => opacity;
            set
            {
                opacity = value;
                RaiseThisPropertyChanged("Opacity");
            }
        }

        #region Parts

        private ObservableList<IPartInstanceDataModel> parts = new ObservableList<IPartInstanceDataModel>();

        public IObservableEnumerable<IPartInstanceDataModel> Parts
        {
            get { return parts; }
        }

        /// <summary>
        /// Adding, removing or clearing parts calls ClearData, so cached vertex, face and collider
        /// data never survive a change to the part set.
        /// </summary>
        public void AddPart(IPartInstanceDataModel part)
        {
            parts.Add(part);
            ClearData();
        }

        public void RemovePart(IPartInstanceDataModel part)
        {
            parts.Remove(part);
            ClearData();
        }

        public void ClearParts()
        {
            parts.Clear();
            ClearData();
        }

        #endregion

        #region Path Points

        /// <summary>
        /// Backing list for PathPoints; unlike the part methods, changes to this list do not call
        /// ClearData.
        /// </summary>
        private ObservableList<IPhysicsPointDataModel> physicsPoints = new ObservableList<IPhysicsPointDataModel>();

        public IObservableEnumerable<IPhysicsPointDataModel> PathPoints
        {
            get { return physicsPoints; }
        }

        public void AddPhysicsPoint(IPhysicsPointDataModel physicsPoint)
        {
            physicsPoints.Add(physicsPoint);
        }

        public void RemovePhysicsPoint(IPhysicsPointDataModel physicsPoint)
        {
            physicsPoints.Remove(physicsPoint);
        }

        public void ClearPhysicsPoint()
        {
            physicsPoints.Clear();
        }

        /// <summary>
        /// Empties both geometry lists in place, so the same list objects remain, and drops the
        /// reference to the collider stream without disposing it.
        /// </summary>
        public void ClearData()
        {
            VertexPositions.Clear();
            FaceIndices.Clear();
            ColliderData = null;
        }

        /// <summary>
        /// Serialized collision data; Clone deep-copies it so the clone and the original do not
        /// share one stream and its position.
        /// </summary>
        public MemoryStream ColliderData { get; set; }
        public Matrix34 OriginalScaleTransformation { get; }

        #endregion

        public IImportSettingsDataModel ImportSettings
        {
            get => _importSettings;

            set
            {
                _importSettings = value;
                RaiseThisPropertyChanged("ImportSettings");
            }
        }

        /// <summary>
        /// With isClearing false, ImportSettings must be set and its OriginalFilePath is
        /// overwritten; with isClearing true, ImportSettings may be null and is not touched, and
        /// only the scene-node URIs are reset.
        /// </summary>
        private void SetImportFilePath(string filePath, bool isClearing)
        {
            if (!isClearing && ImportSettings == null)
            {
                throw new Exception("Re-locating ModelInstances without new ImportSettings is not supported.");
            }

            if (!isClearing)
            {
                ImportSettings.OriginalFilePath = filePath;
            }

            // Parts are skipped when their inventory part, asset handle or scene-node list is
            // null, or when the handle is not an ImportedMeshHandle.
            foreach (var partDm in Parts)
            {
                if (partDm.InventoryPart != null && partDm.InventoryPart.AssetHandle != null)
                {
                    var meshHandle = partDm.InventoryPart.AssetHandle as ImportedMeshHandle;
                    if (meshHandle != null)
                    {
                        if (meshHandle.SceneNodeIds != null)
                        {
                            foreach (SceneNodeId sceneNodeId in meshHandle.SceneNodeIds)
                            {
                                if (!string.IsNullOrEmpty(filePath))
                                {
                                    sceneNodeId.Uri = new Uri(filePath);
                                }
                                else
                                {
                                    sceneNodeId.Uri = null;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when there are no import settings.
        /// </summary>
        public string ImportFilePath
        {
            get
            {
                if (ImportSettings == null)
                {
                    return string.Empty;
                }

                return ImportSettings.OriginalFilePath;
            }
            set
            {
                // Always calls with isClearing false, so assigning this property throws when
                // ImportSettings is null, even for an empty path.
                SetImportFilePath(value, false);
                RaiseThisPropertyChanged("ImportFilePath");
            }
        }

        public bool AutomaticallyReimportFile
        {
            // Reads as false when no import settings exist.
            get { return ImportSettings != null && ImportSettings.AutomaticallyReimportFile; }
            set
            {
                if (ImportSettings == null)
                {
                    throw new Exception("AutomaticallyReimportFile ModelInstances without new ImportSettings is not supported.");
                }

                ImportSettings.AutomaticallyReimportFile = value;
                RaiseThisPropertyChanged("AutomaticallyReimportFile");
            }
        }

        public DateTime DataModelImportTimeStamp
        {
            get
            {
                // Without import settings the getter falls back to the current local time, so
                // repeated reads can return different values.
                if (ImportSettings != null)
                {
                    return ImportSettings.ImportTimeStamp;
                }

                return DateTime.Now;
            }
            set
            {
                ImportSettings.ImportTimeStamp = value;
                RaiseThisPropertyChanged("DataModelImportTimeStamp");
            }
        }

        /// <summary>
        /// Shares its backing field with ImportSettings, but its setter also re-syncs the parts. A
        /// null value clears every scene-node URI, and a non-null value pushes its own
        /// OriginalFilePath back into itself and into all the URIs. It notifies only under the name
        /// ResetImportSettings, not ImportSettings.
        /// </summary>
        public IImportSettingsDataModel ResetImportSettings
        {
            get => _importSettings;

            set
            {
                _importSettings = value;

                if (value == null)
                {
                    SetImportFilePath(string.Empty, true);
                }
                else
                {
                    SetImportFilePath(_importSettings.OriginalFilePath, false);
                }

                RaiseThisPropertyChanged("ResetImportSettings");
            }
        }

        /// <summary>
        /// Model instances start out movable, rotatable and scalable.
        /// </summary>
        public ModelInstanceDataModel()
        {
            IsMovable = true;
            IsRotatable = true;
            IsScalable = true;
        }

        public ModelDrawState ModelDrawState
        {
            get => modelDrawState;
            set
            {
                modelDrawState = value;
                RaiseThisPropertyChanged("ModelDrawState");
            }
        }

        #region Animations

        private ObservableList<IAnimationDataModel> animations = new ObservableList<IAnimationDataModel>();

        public IObservableEnumerable<IAnimationDataModel> Animations
        {
            get { return animations; }
        }

        public void AddAnimation(IAnimationDataModel animation)
        {
            animations.Add(animation);
        }

        public void RemoveAnimation(IAnimationDataModel animation)
        {
            animations.Remove(animation);
        }

        #endregion

        #region Referenceable

        /// <summary>
        /// Yields parts first, then path points, reading both lists again on every enumeration.
        /// </summary>
        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get
            {
                foreach (var part in Parts)
                {
                    yield return part;
                }

                foreach (var physicsPoint in PathPoints)
                {
                    yield return physicsPoint;
                }
            }
        }

        /// <summary>
        /// Yields the base class's links first, then each animation, skipping null entries.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                foreach (var linkReference in base.LinkReferences)
                {
                    yield return linkReference;
                }

                foreach (IAnimationDataModel anim in Animations)
                {
                    if (anim != null)
                    {
                        yield return anim;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Starts from the base clone, then replaces each collection so the clone does not share
        /// list objects with the original. An empty animation list gets a fresh list instead of a
        /// cloned one.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            ModelInstanceDataModel clone = (ModelInstanceDataModel)base.Clone(replaceGuid);
            if (animations.Any())
            {
                clone.animations = (ObservableList<IAnimationDataModel>)animations.Clone();
            }
            else
            {
                clone.animations = new ObservableList<IAnimationDataModel>();
            }

            clone.parts = (ObservableList<IPartInstanceDataModel>)parts.Clone();
            clone.physicsPoints = (ObservableList<IPhysicsPointDataModel>)physicsPoints.Clone();
            clone.VertexPositions = new List<Float3>(VertexPositions);
            clone.FaceIndices = new List<int>(FaceIndices);

            if (ColliderData != null)
            {
                clone.ColliderData = CopyUtility.DeepCopy<MemoryStream>(ColliderData);
            }

            // The physics, mesh-refinement and draw-state objects are cloned only when they are
            // not null.
            if (_userPhysics != null)
            {
                clone._userPhysics = (UserPhysics)_userPhysics.Clone();
            }

            if (_meshRefinementInfo != null)
            {
                clone._meshRefinementInfo = (IMeshRefinementData)_meshRefinementInfo.Clone();
            }

            if (modelDrawState != null)
            {
                clone.modelDrawState = (ModelDrawState)modelDrawState.Clone();
            }

            return clone;
        }

        public void OnContact(ContactPairHeader pairHeader, ContactPair[] pairs)
        {
            bool thisActor = false;
            // Matches contacts by comparing the name of the first shape's actor with this model's
            // Name, so identification depends on those names being equal.
            for (int i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].Shape1.Actor.Name == Name)
                {
                    thisActor = true;
                }
            }
        }
    }
}
