/*
 * Holds the editable state of a decal projected onto part instances. That state covers its image
 * and transparency textures, the part it sits on plus variant and patterned parts, an optional
 * material, a local-space projection matrix, a coordinate-mapping mode with projection limits, and
 * a list of animations. Every setter stores its value and calls RaiseThisPropertyChanged with the
 * property's name; most first return early when the value is unchanged, while several notify on
 * every assignment. LinkReferences reports the other data models the decal points at. Clone
 * replaces the copy's collections and texture operations with clones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class DecalDataModel : BaseDataModel, IDecalDataModel, IAnimatableDataModel, IWorldPositionableDataModel
    {
        /// <summary>
        /// Holds -1 until SortIndex is assigned; the setter raises its notification only when the
        /// number actually changes, so setting 3 twice notifies once.
        /// </summary>
        private int sortIndex = -1;
        /// <summary>
        /// One mapping description per coordinate-generation style, each starting null; their
        /// setters have no equality guard, so assigning the same instance again still raises a
        /// notification.
        /// </summary>
        private MappingInfo planarMappingInfo;
        private MappingInfo sphericalMappingInfo;
        private MappingInfo cylindricalMappingInfo;
        private MappingInfo uvMappingInfo;

        #region IWorldPositionableDataModel Members

        public MappingInfo PlanarMappingInfo
        {
            get { return planarMappingInfo; }
            set
            {
                planarMappingInfo = value;
                RaiseThisPropertyChanged("PlanarMappingInfo");
            }
        }

        public MappingInfo SphericalMappingInfo
        {
            get { return sphericalMappingInfo; }
            set
            {
                sphericalMappingInfo = value;
                RaiseThisPropertyChanged("SphericalMappingInfo");
            }
        }

        public MappingInfo CylindricalMappingInfo
        {
            get { return cylindricalMappingInfo; }
            set
            {
                cylindricalMappingInfo = value;
                RaiseThisPropertyChanged("CylindricalMappingInfo");
            }
        }

        public MappingInfo UVMappingInfo
        {
            get { return uvMappingInfo; }
            set
            {
                uvMappingInfo = value;
                RaiseThisPropertyChanged("UVMappingInfo");
            }
        }

		public int SortIndex
		{
			get { return sortIndex; }
			set
			{
				if (sortIndex == value)
				{
					return;
				}

				sortIndex = value;
				RaiseThisPropertyChanged("SortIndex");
			}
		}
        #endregion

        /// <summary>
        /// Backing fields for the properties below; they start at their type defaults (null, false
        /// or the first enum value), unlike the fields given explicit initialisers further down.
        /// </summary>
        private IInventoryTextureDataModel texture;
        private IInventoryTextureDataModel transparencyTexture;
        private DecalMaskType decalImageMaskType;
        private bool invertTransparencyTexture;
        private IPartInstanceDataModel part;
        private bool lockDecalAspectRatio;
        private bool enableMultiplePartProjection;
        private Winding winding;
        private IInventoryMaterialDataModel material;
        private bool bumpMapDecal;
        private bool detachedDecal;
        private bool projectThroughSurfaces;
        private bool isBeingSimulated;
        private bool isLocked;
        private bool isMaskInverted;
        private bool editDecalAppearance;

        public virtual IInventoryTextureDataModel Texture
        {
            get { return texture; }
            // No equality guard here: assigning the same texture again still raises a Texture
            // notification.
            set
            {
                texture = value;
                RaiseThisPropertyChanged("Texture");
            }
        }

        public IInventoryTextureDataModel TransparencyTexture
        {
            get { return transparencyTexture; }
            set
            {
                transparencyTexture = value;
                RaiseThisPropertyChanged("TransparencyTexture");
            }
        }

        public DecalMaskType DecalImageMaskType
        {
            get { return decalImageMaskType; }
            set
            {
                // Enum values compare by value, so re-selecting the current mask type is a silent
                // no-op.
                if (decalImageMaskType == value) { return; }
                decalImageMaskType = value;
                RaiseThisPropertyChanged("DecalImageMaskType");
            }
        }

        /// <summary>
        /// Starts true; the Material setter switches it back to true when an existing material is
        /// cleared.
        /// </summary>
        private bool enableDecalAppearance = true;
        public bool EnableDecalAppearance
        {
            get { return enableDecalAppearance; }
            set
            {
                if (enableDecalAppearance == value)
                {
                    return;
                }

                enableDecalAppearance = value;
                RaiseThisPropertyChanged("EnableDecalAppearance");
            }
        }

        public bool InvertTransparencyTexture
        {
            get { return invertTransparencyTexture; }
            set
            {
                if (invertTransparencyTexture == value)
                {
                    return;
                }

                invertTransparencyTexture = value;
                RaiseThisPropertyChanged("InvertTransparencyTexture");
            }
        }

        /// <summary>
        /// Created when the decal is constructed, so a new decal has texture operations from the
        /// start; Clone replaces the copy's instance with a clone of this one.
        /// </summary>
        private TextureOperations textureOperations = new TextureOperations();
        public TextureOperations TextureOperations
        {
            get { return textureOperations; }
            set
            {
                if (textureOperations == value)
                {
                    return;
                }

                textureOperations = value;
                RaiseThisPropertyChanged("TextureOperations");
            }
        }

        public IPartInstanceDataModel Part
        {
            get
            {
                return part;
            }
            set
            {
                // Both sides are interface-typed, so == is a reference check: setting the same
                // part instance again raises nothing.
                if (part == value)
                {
                    return;
                }

                part = value;
                RaiseThisPropertyChanged("Part");
            }
        }

        
        /// <summary>
        /// Extra part instances tied to the decal besides Part; exposed read-only through
        /// OtherPartVariants and grown through AddOtherPartVariant.
        /// </summary>
        private ObservableList<IPartInstanceDataModel> otherPartVariants = new ObservableList<IPartInstanceDataModel>();

        public IObservableEnumerable<IPartInstanceDataModel> OtherPartVariants
        {
            get { return otherPartVariants; }
        }

        /// <summary>
        /// Read through PatternedParts and reported by LinkReferences; Clone gives the copy a
        /// cloned list.
        /// </summary>
        private ObservableList<IPartInstanceDataModel> _patternedParts = new ObservableList<IPartInstanceDataModel>();

        public IObservableEnumerable<IPartInstanceDataModel> PatternedParts
        {
            get { return _patternedParts; }
        }
        
        /// <summary>
        /// No null or duplicate check is made before adding; LinkReferences skips null entries of
        /// this list.
        /// </summary>
        public void AddOtherPartVariant(IPartInstanceDataModel partDataModel)
        {
            otherPartVariants.Add(partDataModel);
        }

        public bool LockDecalAspectRatio
        {
            get
            {
                return lockDecalAspectRatio;
            }
            set
            {
                // No equality guard, so every assignment notifies, even when the flag is
                // unchanged.
                lockDecalAspectRatio = value;
                RaiseThisPropertyChanged("LockDecalAspectRatio");
            }
        }

        public bool EnableMultiplePartProjection
        {
            get { return enableMultiplePartProjection; }
            set
            {
                if (enableMultiplePartProjection == value)
                {
                    return;
                }

                enableMultiplePartProjection = value;
                RaiseThisPropertyChanged("EnableMultiplePartProjection");
            }
        }

        /// <summary>
        /// Starts true; like most setters here it notifies only when the flag changes.
        /// </summary>
        private bool enableAutomaticReprojection = true;
        public bool EnableAutomaticReprojection
        {
            get { return enableAutomaticReprojection; }
            set
            {
                if (enableAutomaticReprojection == value)
                {
                    return;
                }

                enableAutomaticReprojection = value;
                RaiseThisPropertyChanged("EnableAutomaticReprojection");
            }
        }

        public Winding Winding
        {
            get { return winding; }
            set
            {
                if (winding == value)
                {
                    return;
                }

                winding = value;
                RaiseThisPropertyChanged("Winding");
            }
        }

        public IInventoryMaterialDataModel Material
        {
            get { return material; }
            set
            {
                // Interface-typed ==, a reference check, so re-setting the same material instance
                // does nothing.
                if (material == value)
                {
                    return;
                }

                // The as cast yields null for any value that is not an InventoryMaterialDataModel,
                // so such a value is checked as if it were null. A rejected value is dropped
                // silently: the old material stays and no notification is raised.
                if (!DecalUtility.IsMaterialSupported(value as InventoryMaterialDataModel))
                {
                    return;
                }

                // Clearing an existing material turns EnableDecalAppearance back on first. If it
                // was false, its notification is raised before the Material one.
                if (material != null && value == null)
                {
                    EnableDecalAppearance = true;
                } 

                material = value;
                RaiseThisPropertyChanged("Material");
            }
        }

        /// <summary>
        /// Starts as the identity matrix; the setter compares with == and notifies only on a
        /// change.
        /// </summary>
        private Matrix34 localSpaceProjection = Matrix34.Identity;
        public Matrix34 LocalSpaceProjection
        {
            get { return localSpaceProjection; }
            set
            {
                if (localSpaceProjection == value)
                {
                    return;
                }

                localSpaceProjection = value;
                RaiseThisPropertyChanged("LocalSpaceProjection");
            }
        }

        /// <summary>
        /// Defaults to Ortho; IsMovable, IsRotatable and IsScalable read this value to decide what
        /// the decal allows.
        /// </summary>
        private TextureCoordinateGenerationEnum decalCoordinateMapping = TextureCoordinateGenerationEnum.Ortho;
        public TextureCoordinateGenerationEnum DecalCoordinateMapping
        {
            get { return decalCoordinateMapping; }
            set
            {
                if (decalCoordinateMapping == value)
                {
                    return;
                }

                decalCoordinateMapping = value;
                RaiseThisPropertyChanged("DecalCoordinateMapping");
            }
        }


        /// <summary>
        /// Starts at 1; float comparison is exact, so 1f and 1.0000001f count as different and both
        /// notify.
        /// </summary>
        private float pojectionMappingHeight = 1;
        public float ProjectionMappingHeight
        {
            get { return pojectionMappingHeight; }
            set
            {
                if (pojectionMappingHeight == value)
                {
                    return;
                }

                pojectionMappingHeight = value;
                RaiseThisPropertyChanged("ProjectionMappingHeight");
            }
        }

        /// <summary>
        /// Meters in one inch (0.0254), held once for all instances as a static field.
        /// </summary>
        public static float METERS_PER_INCH = 0.0254f;

        private bool showDecalTexture = true;
        public bool ShowDecalTexture
        {
            get { return showDecalTexture; }
            set
            {
                if (showDecalTexture == value)
                {
                    return;
                }

                showDecalTexture = value;
                RaiseThisPropertyChanged("ShowDecalTexture");
            }
        }

        public bool BumpMapDecal
        {
            get
            {
                return bumpMapDecal;
            }
            set
            {
                if (bumpMapDecal == value)
                {
                    return;
                }

                bumpMapDecal = value;
                RaiseThisPropertyChanged("BumpMapDecal");
            }
        }

        /// <summary>
        /// Starts at 0.1; as with the other float settings, an exactly equal value raises nothing.
        /// </summary>
        private float maximumProjectionDepth = 0.1f;
        public float MaximumProjectionDepth
        {
            get { return maximumProjectionDepth; }
            set
            {
                if (maximumProjectionDepth == value)
                {
                    return;
                }

                maximumProjectionDepth = value;
                RaiseThisPropertyChanged("MaximumProjectionDepth");
            }
        }

        public bool DetachedDecal
        {
            get { return detachedDecal; }
            set
            {
                if (detachedDecal == value)
                {
                    return;
                }

                detachedDecal = value;
                RaiseThisPropertyChanged("DetachedDecal");
            }
        }

        public bool ProjectThroughSurfaces
        {
            get { return projectThroughSurfaces; }
            set
            {
                if (projectThroughSurfaces == value)
                {
                    return;
                }

                projectThroughSurfaces = value;
                RaiseThisPropertyChanged("ProjectThroughSurfaces");
            }
        }

        /// <summary>
        /// Starts at 1 (fully opaque); the setter does no clamping, so values outside 0 to 1 are
        /// stored as given.
        /// </summary>
        private float opacity = 1f;
        public float Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                if (opacity == value)
                {
                    return;
                }

                opacity = value;
                RaiseThisPropertyChanged("Opacity");
            }

        }

        private DecalFaceType decalFacingType = DecalFaceType.Front;
        public DecalFaceType DecalFacingType
        {
            get
            {
                return DecalFaceType.Front;
            }
            set
            {
                if (decalFacingType == value)
                {
                    return;
                }

                decalFacingType = value;
                RaiseThisPropertyChanged("DecalFacingType");
            }
        }

        /// <summary>
        /// Yields lazily in a fixed order. First come non-null other part variants, then every
        /// patterned part, then Texture, TransparencyTexture, Part and Material when set, and last
        /// the non-null animations. Nothing runs until enumeration, so the lists are read as they
        /// stand at that moment. Example: a decal with one texture, a part and two animations
        /// yields the texture, the part, then both animations.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                foreach (var i in OtherPartVariants)
                {
                    if (i != null)
                    {
                        yield return i;
                    }
                }

                foreach (var i in PatternedParts)
                {
                    yield return i;
                }

                if (Texture != null)
                {
                    yield return Texture;
                }

                if (TransparencyTexture != null)
                {
                    yield return TransparencyTexture;
                }

                if (Part != null)
                {
                    yield return Part;
                }

                if (Material != null)
                {
                    yield return Material;
                }

                foreach (var i in Animations)
                {
                    if (i != null)
                    {
                        yield return i;
                    }
                }
            }
        }

        /// <summary>
        /// Animations attached to the decal; exposed read-only through Animations and changed only
        /// through AddAnimation and RemoveAnimation.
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
        /// Builds on base.Clone, then overwrites the copy's animation, variant and patterned-part
        /// lists with each list's Clone result. Texture operations are cloned the same way when
        /// present; when null, the copy keeps whatever base.Clone put in that field.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            var decal = (DecalDataModel)base.Clone(replaceGuid);
            decal.animations = (ObservableList<IAnimationDataModel>)animations.Clone();
            decal.otherPartVariants = (ObservableList<IPartInstanceDataModel>)otherPartVariants.Clone();
            decal._patternedParts = (ObservableList<IPartInstanceDataModel>)_patternedParts.Clone();

            if (textureOperations != null)
            {
                decal.textureOperations = (TextureOperations)textureOperations.Clone();
            }

            return decal;
        }

        #region IDecalDataModel Members

        /// <summary>
        /// All three capability checks share one rule: false only when DecalCoordinateMapping is
        /// WorldSpace. Under the default Ortho mapping each returns true.
        /// </summary>
        public bool IsMovable
        {
            get { return !(DecalCoordinateMapping == TextureCoordinateGenerationEnum.WorldSpace); }
        }

        public bool IsRotatable
        {
            get { return !(DecalCoordinateMapping == TextureCoordinateGenerationEnum.WorldSpace); }
        }

        public bool IsScalable
        {
            get { return !(DecalCoordinateMapping == TextureCoordinateGenerationEnum.WorldSpace); }
        }

        #endregion

        public bool IsBeingSimulated
        {
            get
            {
                return isBeingSimulated;
            }
            // IsBeingSimulated, IsLocked, IsMaskInverted and EditDecalAppearance have no equality
            // guard, so every assignment raises a notification.
            set
            {
                isBeingSimulated = value;
                RaiseThisPropertyChanged("IsBeingSimulated");
            }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                RaiseThisPropertyChanged("IsLocked");
            }
        }

        public bool IsMaskInverted
        {
            get
            {
                return isMaskInverted;
            }
            set
            {
                isMaskInverted = value;
                RaiseThisPropertyChanged("IsMaskInverted");
            }
        }

        public bool EditDecalAppearance
        {
            get
            {
                return editDecalAppearance;
            }
            set
            {
                editDecalAppearance = value;
                RaiseThisPropertyChanged("EditDecalAppearance");
            }
        }
    }
}
