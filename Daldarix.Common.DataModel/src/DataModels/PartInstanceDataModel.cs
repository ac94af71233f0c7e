/*
 * Holds the state of one part as change-notifying properties: nearly every setter stores its field
 * and then raises a property change under its own name. Two computed properties, VisibleResolved
 * and OpacityResolved, walk up the Parent chain for as long as each parent is an
 * IPartInstanceDataModel. LinkReferences collects every linked data model that is not null. The
 * collider geometry, ColliderData and OriginalScaleTransformation are plain auto-properties that
 * raise no change, and this class never fills or clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Project.Base;
using PhysX;
using Daldarix.Exchange.Scene;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Base.Mesh;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// One part of a model instance, with its material, baked lighting maps, shadow settings and
    /// collider data. Visibility and opacity are resolved up the chain of parent parts.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class PartInstanceDataModel : PositionableDataModel, IPartInstanceDataModel, IPhysicsColliderDataModel
    {
        #region Fields

        /// <summary>
        /// Back reference to the owning model instance. VisibleResolved reads its Active flag at
        /// the top part, and LinkReferences yields it when it is set.
        /// </summary>
        private IModelInstanceDataModel model;
        /// <summary>
        /// When this is null, OpacityResolved uses 1 for the material factor and LinkReferences
        /// leaves the material out.
        /// </summary>
        private IInventoryMaterialDataModel material;
        /// <summary>
        /// Holds the enum's default value until JointType is set.
        /// </summary>
        private JointTypes jointType;
        private bool userAppliedMaterial = false;
        private bool decalPresent = false;

        /// <summary>
        /// Null until assigned. Clone here only replaces the animation list, so copying this field
        /// is left to base.Clone.
        /// </summary>
        private IMeshRefinementData _meshRefinementInfo;

        #endregion

        /// <summary>
        /// Paired with FaceIndices as collider geometry. Nothing in this class clears or rebuilds
        /// the two lists, and Clone here gives the copy no new lists.
        /// </summary>
        public List<Float3> VertexPositions { get; set; } = new List<Float3>();

        public List<int> FaceIndices { get; set; } = new List<int>();

        /// <summary>
        /// Not written to XML, so after XML deserialization it holds only the empty list from the
        /// initializer.
        /// </summary>
        [XmlIgnore]
        public List<SceneNodeId> SceneNodeIds { get; set; } = new List<SceneNodeId>();

        /// <summary>
        /// Starts at the identity transform, so a part that is never given a position has no
        /// offset.
        /// </summary>
        public Matrix34 DefaultPhysSimStateCarPartPos { get; set; } = Matrix34.Identity;
        
        /// <summary>
        /// The only setter here that raises no property change, so bindings are not updated when it
        /// changes.
        /// </summary>
        public bool DecalPresent
        {
            get { return decalPresent; }
            set { decalPresent = value; }
        }

        public IModelInstanceDataModel Model
        {
            get { return model; }
            set
            {
                model = value;
                RaiseThisPropertyChanged("Model");
            }
        }

        /// <summary>
        /// Not written to XML, so after XML deserialization this property is null.
        /// </summary>
        [XmlIgnore]
        public IMeshRefinementData MeshRefinementInfo
        {
            get => _meshRefinementInfo;

            set
            {
                _meshRefinementInfo = value;
                RaiseThisPropertyChanged("MeshRefinementInfo");
            }
        }

        /// <summary>
        /// Starts as a NullUserPhysics object, so code that reads UserPhysics gets an object rather
        /// than null unless null is assigned explicitly.
        /// </summary>
        private UserPhysics _userPhysics = new NullUserPhysics();
        public UserPhysics UserPhysics
        {
            get => _userPhysics;

            set
            {
                _userPhysics = value;
                RaiseThisPropertyChanged("UserPhysics");
            }
        }

        /// <summary>
        /// Holds only this part's own flag; VisibleResolved combines it with the flags of the
        /// ancestor parts.
        /// </summary>
        private bool visible = true;

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                RaiseThisPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// A part is visible only if it and every ancestor part are visible. At the top part the
        /// owning model's Active flag decides, and a part with no model counts as visible.
        /// </summary>
        public bool VisibleResolved
        {
            get
            {
                // A hidden part returns at once, so no ancestor is read. Example: if this part is
                // hidden, the result is false even when every parent is visible.
                if (!visible)
                {
                    return false;
                }

                // A null parent, or a parent that is not a part, makes this the top part. Example:
                // this part is visible, its parent is visible and the grandparent is hidden, so
                // the result is false.
                var parentPart = Parent as IPartInstanceDataModel;
                if (parentPart == null)
                {
                    // A top part with no model is treated as visible; otherwise the model's Active
                    // flag decides.
                    return Model?.Active ?? true;
                }

                // Recurses once per ancestor part, so the number of calls equals the depth of the
                // part chain.
                return parentPart.VisibleResolved;
            }
        }

        private bool hasBakedLighting;

        /// <summary>
        /// Not written to XML, so after XML deserialization this reads false.
        /// </summary>
        [XmlIgnore]
        public bool HasBakedLighting
        {
            get => hasBakedLighting;
            set
            {
                hasBakedLighting = value;
                RaiseThisPropertyChanged("HasBakedLighting");
            }
        }

        /// <summary>
        /// UI expansion state kept on the model so it survives rebuilding the tree view; it is
        /// never serialized to XML.
        /// </summary>
        [XmlIgnore]
        public bool UiState_Expanded_Hack { get; set; } = false;

        #region Shadows

        /// <summary>
        /// Shadow flags start false; a part casts no ground shadow and catches none until these are
        /// set.
        /// </summary>
        private bool castsGroundShadows;
        private bool isShadowCatcher;
        /// <summary>
        /// Catcher intensity starts at 1, while reflection and roughness start at 0.
        /// </summary>
        private float shadowCatcherIntensity = 1f;
        private float shadowCatcherReflection;
        private float shadowCatcherRoughness;
        private bool showInEnvironmentPassesOnly;

        public bool CastsGroundShadows
        {
            get => castsGroundShadows;
            set
            {
                castsGroundShadows = value;
                RaiseThisPropertyChanged("CastsGroundShadows");
            }
        }

        public bool IsShadowCatcher
        {
            get => isShadowCatcher;
            set
            {
                isShadowCatcher = value;
                RaiseThisPropertyChanged("IsShadowCatcher");
            }
        }

        public float ShadowCatcherIntensity
        {
            get => shadowCatcherIntensity;
            set
            {
                shadowCatcherIntensity = value;
                RaiseThisPropertyChanged("ShadowCatcherIntensity");
            }
        }

        public float ShadowCatcherReflection
        {
            get => shadowCatcherReflection;
            set
            {
                shadowCatcherReflection = value;
                RaiseThisPropertyChanged("ShadowCatcherReflection");
            }
        }

        public float ShadowCatcherRoughness
        {
            get => shadowCatcherRoughness;
            set
            {
                shadowCatcherRoughness = value;
                RaiseThisPropertyChanged("ShadowCatcherRoughness");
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

        #endregion
        
        /// <summary>
        /// OpacityResolved depends on the material, but this setter only raises a change for
        /// Material, not for OpacityResolved.
        /// </summary>
        public IInventoryMaterialDataModel Material
        {
            get { return material; }
            set
            {
                material = value;
                RaiseThisPropertyChanged("Material");
            }
        }

        public JointTypes JointType
        {
            get { return jointType; }
            set
            {
                jointType = value;
                RaiseThisPropertyChanged("JointType");
            }
        }

        
        /// <summary>
        /// ModelInstanceDataModel reads AssetHandle through this property to reach the part's scene
        /// node ids when the import file path changes.
        /// </summary>
        private IInventoryPartDataModel inventoryPart = null;

        public IInventoryPartDataModel InventoryPart
        {
            get => inventoryPart;

            set
            {
                inventoryPart = value;
                RaiseThisPropertyChanged("InventoryPart");
            }
        }

        #region Animations

        /// <summary>
        /// Not readonly, because Clone swaps in its own list on the copy.
        /// </summary>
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

        /// <summary>
        /// The clone gets its own animation list, holding the same animations.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            // The cast assumes that base.Clone returns an object of this runtime type.
            var result = (PartInstanceDataModel) base.Clone(replaceGuid);
            // Replaces the list reference that the copy got from base.Clone, so AddAnimation and
            // RemoveAnimation on the copy leave this instance's list unchanged.
            result.animations = (ObservableList<IAnimationDataModel>) animations.Clone();
            return result;
        }

        #endregion

        #region Baked Lighting

        /// <summary>
        /// Each baked map stays null until it is assigned; a null map is skipped in LinkReferences.
        /// </summary>
        private IInventoryTextureDataModel bakedMapAO = null;

        public IInventoryTextureDataModel BakedMapAO
        {
            get => bakedMapAO;

            set
            {
                bakedMapAO = value;
                RaiseThisPropertyChanged("BakedMapAO");
            }
        }

        private IInventoryTextureDataModel bakedMapSH1 = null;

        public IInventoryTextureDataModel BakedMapSH1
        {
            get => bakedMapSH1;

            set
            {
                bakedMapSH1 = value;
                RaiseThisPropertyChanged("BakedMapSH1");
            }
        }

        private IInventoryTextureDataModel bakedMapSH2 = null;

        public IInventoryTextureDataModel BakedMapSH2
        {
            get => bakedMapSH2;

            set
            {
                bakedMapSH2 = value;
                RaiseThisPropertyChanged("BakedMapSH2");
            }
        }

        private IInventoryTextureDataModel bakedMapSH3 = null;

        public IInventoryTextureDataModel BakedMapSH3
        {
            get => bakedMapSH3;

            set
            {
                bakedMapSH3 = value;
                RaiseThisPropertyChanged("BakedMapSH3");
            }
        }

        private IInventoryTextureDataModel bakedMapSH4 = null;

        public IInventoryTextureDataModel BakedMapSH4
        {
            get => bakedMapSH4;

            set
            {
                bakedMapSH4 = value;
                RaiseThisPropertyChanged("BakedMapSH4");
            }
        }

        /// <summary>
        /// Baked maps start enabled, at full intensity.
        /// </summary>
        private bool enableBakedMaps = true;
        private float bakedMapIntensity = 1f;
        /// <summary>
        /// Corner rounding starts at 0, and opacity starts at 1, which is the neutral factor in
        /// OpacityResolved.
        /// </summary>
        private float cornerRounding;
        private float opacity = 1f;

        public bool EnableBakedMaps
        {
            get => enableBakedMaps;
            set
            {
                enableBakedMaps = value;
                RaiseThisPropertyChanged("EnableBakedMaps");
            }
        }

        public float BakedMapIntensity
        {
            get => bakedMapIntensity;
            set
            {
                bakedMapIntensity = value;
                RaiseThisPropertyChanged("BakedMapIntensity");
            }
        }

        public float CornerRounding
        {
            get => cornerRounding;
            set
            {
                cornerRounding = value;
                RaiseThisPropertyChanged("CornerRounding");
            }
        }

        public float Opacity
        {
            get => opacity;
            set
            {
                // No range check is made, so the value goes straight into the OpacityResolved
                // product. Example: an opacity of 2 under a parent at 0.5 gives 1.
                opacity = value;
                RaiseThisPropertyChanged("Opacity");
            }
        }

        #endregion

        /// <summary>
        /// Raises no change, and Clone here does not copy it.
        /// </summary>
        public MemoryStream ColliderData { get; set; }
        /// <summary>
        /// Has a public setter, so callers may replace it at any time.
        /// </summary>
        public Matrix34 OriginalScaleTransformation { get; set; }

        /// <summary>
        /// Multiplies the part's own opacity, the material's opacity and the parent's resolved
        /// opacity. Example: 0.5 × 0.8 × 1 = 0.4. A missing material or a top-level part counts as
        /// 1.
        /// </summary>
        public float OpacityResolved => Opacity * (Material?.GetOpacity() ?? 1.0f) * ((Parent as IPartInstanceDataModel)?.OpacityResolved ?? 1f);

        /// <summary>
        /// A plain auto-property that raises no property change, unlike UserAppliedMaterial next to
        /// it.
        /// </summary>
        public string ImportedMaterialName { get; set; }
        public bool UserAppliedMaterial {
            get => userAppliedMaterial;

            set
            {
                userAppliedMaterial = value;
                RaiseThisPropertyChanged("UserAppliedMaterial");
            }
        }

        #region Constructor
        /// <summary>
        /// Marks the part as movable, rotatable and scalable from the start.
        /// </summary>
        public PartInstanceDataModel()
        {
            IsMovable = true;
            IsRotatable = true;
            IsScalable = true;
        }

        #endregion

        #region Referenceable

        /// <summary>
        /// Yields only non-null links: the owning model, the inventory part, animations, the
        /// material and each baked texture. The baked textures come in the order AO, SH1 to SH4.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // The base links come first, so consumers see them before this class's links.
                foreach (var linkRef in base.LinkReferences)
                {
                    yield return linkRef;
                }

                // The owning model is yielded as a link, not as data, so a part refers to its
                // model without holding it.
                if (Model != null)
                {
                    yield return Model;
                }

                if (InventoryPart != null)
                {
                    yield return InventoryPart;
                }

                // Null entries inside the animation list are dropped, as they are for every other
                // link here.
                if (Animations != null)
                {
                    foreach (IAnimationDataModel anim in Animations)
                    {
                        if (anim != null)
                        {
                            yield return anim;
                        }
                    }
                }

                if (Material != null)
                {
                    yield return Material;
                }

                if (BakedMapAO != null)
                {
                    yield return BakedMapAO;
                }

                if (BakedMapSH1 != null)
                {
                    yield return BakedMapSH1;
                }

                if (BakedMapSH2 != null)
                {
                    yield return BakedMapSH2;
                }

                if (BakedMapSH3 != null)
                {
                    yield return BakedMapSH3;
                }

                if (BakedMapSH4 != null)
                {
                    yield return BakedMapSH4;
                }
            }
        }

        #endregion
        
        /// <summary>
        /// PhysX contact callback. It matches this part by comparing the first shape's actor name
        /// with Name.
        /// </summary>
        public void OnContact(ContactPairHeader pairHeader, ContactPair[] pairs)
        {
            bool thisActor = false;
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
