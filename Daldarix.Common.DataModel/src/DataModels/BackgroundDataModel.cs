using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Project.Base;
using System;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Background model to render with.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class BackgroundDataModel : BaseDataModel, IBackgroundDataModel
    {
        /// <summary>
        /// Defaults to an opaque dark grey, 0.22 in each colour channel.
        /// </summary>
        private Color4F backgroundColor = new Color4F(0.22f, 0.22f, 0.22f, 1.0f);
        /// <summary>
        /// The color for the background.
        /// </summary>
        public Color4F BackgroundColor
        {
            get => this.backgroundColor;
            set {
                this.backgroundColor = value;
                this.RaiseThisPropertyChanged("BackgroundColor");
            }
        }

        private BackgroundType backgroundType;

        /// <summary>
        /// The type describing a single color, texture, positional texture, etc, used for the background.
        /// </summary>
        public BackgroundType BackgroundType
        {
            get => this.backgroundType;
            set
            {
                this.backgroundType = value;
                this.RaiseThisPropertyChanged("BackgroundType");
            }
        }

        private bool showInEnvironmentOnly;

        /// <summary>
        /// Show in background only (not for reflection).
        /// </summary>
        public bool ShowInEnvironmentOnly
        {
            get => this.showInEnvironmentOnly;
            set
            {
                this.showInEnvironmentOnly = value;
                this.RaiseThisPropertyChanged("ShowInEnvironmentOnly");
            }
        }

        private float reflectivity;

        /// <summary>
        /// The reflection strength.
        /// </summary>
        public float Reflectivity
        {
            get => this.reflectivity;
            set
            {
                this.reflectivity = value;
                this.RaiseThisPropertyChanged("Reflectivity");
            }
        }

        private float groundReflectionRoughness = 0.001f;

        /// <summary>
        /// The roughness of the ground reflection.
        /// </summary>
        public float GroundReflectionRoughness
        {
            get => this.groundReflectionRoughness;
            set
            {
                this.groundReflectionRoughness = value;
                this.RaiseThisPropertyChanged("GroundReflectionRoughness");
            }
        }

        private IInventoryTextureDataModel texture;

        /// <summary>
        /// The current projection texture.
        /// </summary>
        public IInventoryTextureDataModel Texture
        {
            get => this.texture;
            set
            {
                this.texture = value;
                this.RaiseThisPropertyChanged("Texture");
            }
        }

        private string hdrlsProjectData;

        /// <summary>
        /// The current project data for an HDRLS background.
        /// </summary>
        public string HdrlsProjectData
        {
            get => this.hdrlsProjectData;
            set
            {
                this.hdrlsProjectData = value;
                this.RaiseThisPropertyChanged("HdrlsProjectData");
            }
        }

        /// <summary>
        /// Always holds a concrete List so RewriteHiddenReferences can replace entries by index.
        /// </summary>
        private List<IInventoryTextureDataModel> hdrlsLinkedTextures = new List<IInventoryTextureDataModel>();

        /// <summary>
        /// The linked textures of an HDRLS background.
        /// </summary>
        public IEnumerable<IInventoryTextureDataModel> HdrlsLinkedTextures
        {
            get => this.hdrlsLinkedTextures;
            // The incoming sequence is copied with ToList, so later changes to the caller's
            // collection are not seen; a null value throws.
            set
            {
                this.hdrlsLinkedTextures = value.ToList();
                this.RaiseThisPropertyChanged("HdrlsLinkedTextures");
            }
        }

        private float shadowIntensity = 1f;

        /// <summary>
        /// The intensity of the ground shadow.
        /// </summary>
        public float ShadowIntensity
        {
            get => this.shadowIntensity;
            set
            {
                this.shadowIntensity = value;
                this.RaiseThisPropertyChanged("ShadowIntensity");
            }
        }

        /// <summary>
        /// Ground shadow starts enabled; reflection starts disabled.
        /// </summary>
        private bool enableGroundShadow = true;

        /// <summary>
        /// Render a ground shadow model. Should be disabled during ray tracing mode.
        /// </summary>
        public bool EnableGroundShadow
        {
            get => this.enableGroundShadow;
            set
            {
                this.enableGroundShadow = value;
                this.RaiseThisPropertyChanged("EnableGroundShadow");
            }
        }

        private bool _fadedGroundShadow;

        public bool FadedGroundShadow
        {
            get => this._fadedGroundShadow;
            set
            {
                this._fadedGroundShadow = value;
                this.RaiseThisPropertyChanged("FadedGroundShadow");
            }
        }

        private bool enableReflection;

        /// <summary>
        /// Render a ground reflection.
        /// </summary>
        public bool EnableReflection
        {
            get => this.enableReflection;
            set
            {
                this.enableReflection = value;
                this.RaiseThisPropertyChanged("EnableReflection");
            }
        }

        private float brightness = 1f;

        /// <summary>
        /// The brightness of the texture of a Sphere map (IMG).
        /// </summary>
        public float Brightness
        {
            get => this.brightness;
            set
            {
                this.brightness = value;
                this.RaiseThisPropertyChanged("Brightness");
            }
        }

        /// <summary>
        /// Default rotation is a quarter turn, pi / 2 radians, about 1.5708.
        /// </summary>
        private float rotation = (float)(Math.PI / 2f);

        /// <summary>
        /// The rotation of the texture around the sphere (radians).
        /// </summary>
        public float Rotation
        {
            get => this.rotation;
            set
            {
                this.rotation = value;
                this.RaiseThisPropertyChanged("Rotation");
            }
        }

        private Color4F color = Color4F.White;
        /// <summary>
        /// The color of the color only sphere map.
        /// </summary>
        public Color4F Color
        {
            get => this.color;
            set
            {
                this.color = value;
                this.RaiseThisPropertyChanged("Color");
            }
        }

        private float radius = 25.0f;
        /// <summary>
        /// The radius of the background.
        /// </summary>
        public float Radius
        {
            get => this.radius;
            set
            {
                this.radius = value;
                this.RaiseThisPropertyChanged("Radius");
            }
        }

        private float imageCenterHeight = 2.0f;
        /// <summary>
        /// The height of the position of the center of the image of a Sphere map (IMG) (meters).
        /// </summary>
        public float ImageCenterHeight
        {
            get => this.imageCenterHeight;
            set
            {
                this.imageCenterHeight = value;
                this.RaiseThisPropertyChanged("ImageCenterHeight");
            }
        }

        private float gammaCorrection = 1.0f;
        /// <summary>
        /// The gamma correction for a Sphere map (IMG).
        /// </summary>
        public float GammaCorrection
        {
            get => this.gammaCorrection;
            set
            {
                this.gammaCorrection = value;
                this.RaiseThisPropertyChanged("GammaCorrection");
            }
        }

        private bool flipImageX;

        /// <summary>
        /// Flip the image horizontally.
        /// </summary>
        public bool FlipImageX
        {
            get => this.flipImageX;
            set
            {
                this.flipImageX = value;
                this.RaiseThisPropertyChanged("FlipImageX");
            }
        }

        private bool enableSecretSauce;

        /// <summary>
        /// Turn secret sauce on or off.
        /// </summary>
        public bool EnableSecretSauce
        {
            get => this.enableSecretSauce;
            set
            {
                this.enableSecretSauce = value;
                this.RaiseThisPropertyChanged("EnableSecretSauce");
            }
        }

        /// <summary>
        /// Both arc cutoffs start at 0.5 of the 0 to 1 range.
        /// </summary>
        private float arcBegin = 0.5f;
        /// <summary>
        /// Arc cutoff begin. (0-1)
        /// </summary>
        public float ArcBegin
        {
            get => this.arcBegin;
            set
            {
                this.arcBegin = value;
                this.RaiseThisPropertyChanged("ArcBegin");
            }
        }

        private float arcEnd = 0.5f;
        /// <summary>
        /// Arc cutoff end. (0-1)
        /// </summary>
        public float ArcEnd
        {
            get => this.arcEnd;
            set
            {
                this.arcEnd = value;
                this.RaiseThisPropertyChanged("ArcEnd");
            }
        }

        private bool enablePhysicalSky;

        /// <summary>
        /// The physical sky is a dynamic sky depending on the current date and location of the user.
        /// </summary>
        public bool EnablePhysicalSky
        {
            get => this.enablePhysicalSky;
            set
            {
                this.enablePhysicalSky = value;
                this.RaiseThisPropertyChanged("EnablePhysicalSky");
            }
        }

        private bool enableGrid;
        /// <summary>
        /// The enable grid styling for the environment.
        /// </summary>
        public bool EnableGrid
        {
            get => this.enableGrid;
            set
            {
                this.enableGrid = value;
                this.RaiseThisPropertyChanged("EnableGrid");
            }
        }

        private float gridCellSize = 1.0f;
        /// <summary>
        /// The grid cell size.
        /// </summary>
        public float GridCellSize
        {
            get => this.gridCellSize;
            set
            {
                this.gridCellSize = value;
                this.RaiseThisPropertyChanged("GridCellSize");
            }
        }

        private Color4F gridColor = Color4F.White;
        /// <summary>
        /// The color of the grid.
        /// </summary>
        public Color4F GridColor
        {
            get => this.gridColor;
            set
            {
                this.gridColor = value;
                this.RaiseThisPropertyChanged("GridColor");
            }
        }

        /// <summary>
        /// Culling below ground starts enabled.
        /// </summary>
        private bool cullBelowGround = true;
        /// <summary>
        /// Controls whether to display environment if the eye is below ground.
        /// </summary>
        public bool CullBelowGround
        {
            get => this.cullBelowGround;
            set
            {
                // Skips the event when the value is unchanged, unlike the neighbouring setters.
                if (this.cullBelowGround == value)
                    return;
                this.cullBelowGround = value;
                this.RaiseThisPropertyChanged("CullBelowGround");
            }
        }

        /// <summary>
        /// Never null on a new instance, but the setter accepts null, which Clone tolerates.
        /// </summary>
        private EnvironmentPhysicalSkyData physicalSkyData = new EnvironmentPhysicalSkyData();

        /// <summary>
        /// The settings of the physical sky.
        /// </summary>
        public EnvironmentPhysicalSkyData PhysicalSkyData
        {
            get => this.physicalSkyData;
            set
            {
                this.physicalSkyData = value;
                this.RaiseThisPropertyChanged("PhysicalSkyData");
            }
        }

        private bool canBeLiveUpdated;

        /// <summary>
        /// Whether or not this environment can be updated live with the current settings.
        /// </summary>
        public bool CanBeLiveUpdated
        {
            get => this.canBeLiveUpdated;
            set
            {
                this.canBeLiveUpdated = value;
                this.RaiseThisPropertyChanged("CanBeLiveUpdated");
            }
        }

        private bool _causticSamplingEnabled;
        public bool CausticSamplingEnabled
        {
            get => this._causticSamplingEnabled;
            set
            {
                this._causticSamplingEnabled = value;
                this.RaiseThisPropertyChanged("CausticSamplingEnabled");
            }
        }

        private bool _autoUpdate;
        public bool AutoUpdate
        {
            get => this._autoUpdate;
            set
            {
                this._autoUpdate = value;
                this.RaiseThisPropertyChanged("AutoUpdate");
            }
        }

        /// <summary>
        /// The animation list is separate from the one on AnimationSetDataModel and is cloned on
        /// its own.
        /// </summary>
        private ObservableList<IAnimationDataModel> animations = new ObservableList<IAnimationDataModel>();
        public IObservableEnumerable<IAnimationDataModel> Animations => this.animations;

        public void AddAnimation(IAnimationDataModel animation)
        {
            this.animations.Add(animation);
        }
        public void RemoveAnimation(IAnimationDataModel animation)
        {
            this.animations.Remove(animation);
        }

        /// <summary>
        /// Order is animations, then the main texture, then the HDRLS linked textures; null entries
        /// are skipped throughout.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                foreach (var animation in this.Animations)
                {
                    if (animation != null)
                        yield return animation;
                }
                if (this.Texture != null)
                    yield return this.Texture;
                foreach (var inventoryTextureDataModel in this.HdrlsLinkedTextures)
                {
                    if (inventoryTextureDataModel != null)
                        yield return inventoryTextureDataModel;
                }
            }
        }

        /// <summary>
        /// Animations, physical sky data and the linked-texture list are given their own copies;
        /// the texture reference is left as base.Clone produces it.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            //ensure we clone our animations
            BackgroundDataModel retVal = (BackgroundDataModel)base.Clone(replaceGuid);
            retVal.animations = (ObservableList<IAnimationDataModel>)this.animations.Clone();
            retVal.hdrlsLinkedTextures = new List<IInventoryTextureDataModel>(this.hdrlsLinkedTextures);
            // A null sky data stays null in the copy instead of throwing.
            if (this.physicalSkyData != null)
                retVal.physicalSkyData = (EnvironmentPhysicalSkyData)this.physicalSkyData.Clone();

            return retVal;
        }

        /// <summary>
        /// Replaces each linked texture that has an entry in the mapping, in place and by index;
        /// unmapped and null entries stay as they are. No change event is raised.
        /// </summary>
        public override void RewriteHiddenReferences(IDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            // Written as an index loop because list entries are assigned while iterating.
            for (int i = 0; i < this.hdrlsLinkedTextures.Count; i++)
            {
                var hTex = this.hdrlsLinkedTextures[i];
                if (hTex != null && mapping.ContainsKey(hTex))
                    this.hdrlsLinkedTextures[i] = (IInventoryTextureDataModel)mapping[hTex];
            }
        }
    }
}
