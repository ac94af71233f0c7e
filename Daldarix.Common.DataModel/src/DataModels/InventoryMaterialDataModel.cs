/*
 * Holds one inventory material for data binding: a UserMaterial, one texture data model slot per
 * shading channel, a TextureOperations object for each channel, a free texture list, a dictionary
 * of distilled textures, animations and a few flags. Almost every setter stores its value and then
 * raises a property-changed notice, so bound views learn of each edit. The alpha link lets the
 * transparency slot and its operations read from the diffuse ones, so DiffuseMap,
 * DiffuseTextureOperations and LinkAlphaToDiffuse raise extra notices for the transparency
 * properties. LinkReferences lists every data model this material points to and the two
 * hidden-reference methods pass remapping and removal on to a multi-layer material. Clone builds a
 * copy that gets its own material, animation list and per-channel operations objects.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Reflection;
    using global::System.Windows;
    using Daldarix.Common.Animation;
    using Daldarix.Common.Asset.Direct3DWrapper;
    using Daldarix.Common.DataModel.Base;
    using Daldarix.Common.Graphics;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Graphics.Material;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Texture;

    /// <summary>
    /// Model of one material in the inventory; the base type supplies the change-notice helpers and
    /// the Clone, LinkReferences and hidden-reference hooks overridden below.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class InventoryMaterialDataModel : BaseDataModel, IInventoryMaterialDataModel
    {
        /// <summary>
        /// Distilled textures keyed by lookup type and exposed through DistTextures; nothing in
        /// this class adds entries, and Clone gives the copy a new dictionary holding the same
        /// TextureWrapper values.
        /// </summary>
        private Dictionary<TextureLookupType, TextureWrapper> _distilledTextures = new Dictionary<TextureLookupType, TextureWrapper>();
        /// <summary>
        /// Current material; LinkReferences, RewriteHiddenReferences and RemoveHiddenReferences
        /// look inside it only when it is a MultiLayerRuntimeMaterial.
        /// </summary>
        private UserMaterial material;
        /// <summary>
        /// Backing fields for the per-channel texture slots; null means the channel has no texture,
        /// and LinkReferences skips null slots.
        /// </summary>
        private IInventoryTextureDataModel diffuseMap;
        private IInventoryTextureDataModel specularMap;
        private IInventoryTextureDataModel metallicMap;
        private IInventoryTextureDataModel roughnessMap;
        /// <summary>
        /// Read only while the alpha link is off. While the link is on, TransparencyMap returns
        /// diffuseMap and ignores writes, so this field keeps its old value until the link turns
        /// off.
        /// </summary>
        private IInventoryTextureDataModel transparencyMap;
        private IInventoryTextureDataModel bumpMap;
        private IInventoryTextureDataModel displacementMap;
        private IInventoryTextureDataModel anisotropicMap;
        private IInventoryTextureDataModel anisotropicRotationMap;
        private IInventoryTextureDataModel flakeColorMap;
        private IInventoryTextureDataModel flakeCoverageMap;
        private IInventoryTextureDataModel flakeRoughnessMap;
        private IInventoryTextureDataModel flakeSizeMap;
        private IInventoryTextureDataModel flipFlopAmountMap;
        private IInventoryTextureDataModel flipFlopColorMap;
        private IInventoryTextureDataModel emissiveMap;
        private IInventoryTextureDataModel sheenMap;
        private IInventoryTextureDataModel sheenRoughnessMap;
        private IInventoryTextureDataModel specularAmountMap;
        private IInventoryTextureDataModel clearCoatMap;
        private IInventoryTextureDataModel clearCoatRoughnessMap;
        private IInventoryTextureDataModel clearCoatNormalMap;
        /// <summary>
        /// Textures not tied to a named channel; entries may be null and LinkReferences skips them.
        /// </summary>
        private ObservableList<IInventoryTextureDataModel> textures = new ObservableList<IInventoryTextureDataModel>();
        private bool linkTiling;
        /// <summary>
        /// Raw link flag. The LinkAlphaToDiffuse getter also needs a diffuse map, so this flag
        /// alone does not link transparency to diffuse.
        /// </summary>
        private bool linkAlphaToDiffuse;
        /// <summary>
        /// Separate from the per-channel operations fields below; Clone copies the list but the
        /// copy shares its TextureOperations instances.
        /// </summary>
        private List<TextureOperations> _textureOperationsList = new List<TextureOperations>();
        /// <summary>
        /// One operations object per channel, created here so getters return an object by default;
        /// setters still accept null, and Clone skips cloning null ones.
        /// </summary>
        private TextureOperations bumpTextureOperations = new TextureOperations();
        private TextureOperations displacementTextureOperations = new TextureOperations();
        private TextureOperations transparencyTextureOperations = new TextureOperations();
        private TextureOperations specularTextureOperations = new TextureOperations();
        private TextureOperations metallicTextureOperations = new TextureOperations();
        private TextureOperations roughnessTextureOperations = new TextureOperations();
        private TextureOperations diffuseTextureOperations = new TextureOperations();
        private TextureOperations anisotropicTextureOperations = new TextureOperations();
        /// <summary>
        /// Thin-film thickness has operations but no matching texture slot in this class; Clone
        /// still gives it its own copy.
        /// </summary>
        private TextureOperations thinFilmThicknessTextureOperations = new TextureOperations();
        private TextureOperations flakeColorTextureOperations = new TextureOperations();
        private TextureOperations flakeCoverageTextureOperations = new TextureOperations();
        private TextureOperations flakeRoughnessTextureOperations = new TextureOperations();
        private TextureOperations flakeSizeTextureOperations = new TextureOperations();
        private TextureOperations flipFlopAmountTextureOperations = new TextureOperations();
        private TextureOperations flipFlopColorTextureOperations = new TextureOperations();
        private TextureOperations anisotropicRotationTextureOperations = new TextureOperations();
        private TextureOperations clearcoatTextureOperations = new TextureOperations();
        private TextureOperations clearcoatRoughnessTextureOperations = new TextureOperations();
        private TextureOperations clearcoatNormalTextureOperations = new TextureOperations();
        private TextureOperations emissiveMapTextureOperations = new TextureOperations();
        private TextureOperations sheenMapTextureOperations = new TextureOperations();
        private TextureOperations sheenRoughnessMapTextureOperations = new TextureOperations();
        private TextureOperations specularAmountMapTextureOperations = new TextureOperations();
        private bool bumpAsDisplacement;
        private bool canBeLiveUpdated;

        /// <summary>
        /// Backing list for Animations; the public property is read-only, so callers change it
        /// through AddAnimation and RemoveAnimation.
        /// </summary>
        private ObservableList<IAnimationDataModel> animations = new ObservableList<IAnimationDataModel>();

        public UserMaterial Material
        {
            get { return this.material; }
            // Notifies on every assignment, even when the same instance is assigned again; there
            // is no equality check here or in the other plain setters.
            set { this.material = value; RaiseThisPropertyChanged(); }
        }

        public IInventoryTextureDataModel DiffuseMap
        {
            get
            {
                return this.diffuseMap;
            }

            set
            {
                this.diffuseMap = value;
                RaiseThisPropertyChanged();
                // Checked after the assignment, so it sees the new map. With the raw flag on, a
                // non-null map makes TransparencyMap return it, so that notice is raised too.
                // Assigning null makes the link read false, so no TransparencyMap notice is raised
                // even though TransparencyMap now returns transparencyMap.
                if (this.LinkAlphaToDiffuse)
                {
                    this.RaisePropertyChanged("TransparencyMap");
                }
            }
        }

        /// <summary>
        /// Plain slots like this one store the value and raise a notice with no equality or null
        /// check; null clears the channel.
        /// </summary>
        public IInventoryTextureDataModel SpecularMap
        {
            get
            {
                return this.specularMap;
            }

            set
            {
                this.specularMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel MetallicMap
        {
            get
            {
                return this.metallicMap;
            }

            set
            {
                this.metallicMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel RoughnessMap
        {
            get
            {
                return this.roughnessMap;
            }

            set
            {
                this.roughnessMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel TransparencyMap
        {
            get
            {
                // The result depends on both the flag and the diffuse slot. With the flag on and
                // DiffuseMap set, the result is diffuseMap. With the flag on and DiffuseMap null,
                // the link reads false, so the result is transparencyMap.
                return this.LinkAlphaToDiffuse == true? this.diffuseMap : this.transparencyMap;
            }

            set
            {
                // Writes made while linked are dropped without a notice. The caller gets no error,
                // and a later read still returns the diffuse map.
                if (this.LinkAlphaToDiffuse == true)
                {
                    return;
                }

                this.transparencyMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel BumpMap
        {
            get
            {
                return this.bumpMap;
            }

            set
            {
                this.bumpMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel DisplacementMap
        {
            get
            {
                return this.displacementMap;
            }

            set
            {
                this.displacementMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel AnisotropicMap
        {
            get
            {
                return this.anisotropicMap;
            }

            set
            {
                this.anisotropicMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel AnisotropicRotationMap
        {
            get
            {
                return this.anisotropicRotationMap;
            }

            set
            {
                this.anisotropicRotationMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel FlakeColorMap
        {
            get
            {
                return this.flakeColorMap;
            }

            set
            {
                this.flakeColorMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel FlakeCoverageMap
        {
            get
            {
                return this.flakeCoverageMap;
            }

            set
            {
                this.flakeCoverageMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel FlakeRoughnessMap
        {
            get
            {
                return this.flakeRoughnessMap;
            }

            set
            {
                this.flakeRoughnessMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel FlakeSizeMap
        {
            get
            {
                return this.flakeSizeMap;
            }

            set
            {
                this.flakeSizeMap = value;
                RaiseThisPropertyChanged();
            }
        }


        public IInventoryTextureDataModel FlipFlopAmountMap
        {
            get
            {
                return this.flipFlopAmountMap;
            }

            set
            {
                this.flipFlopAmountMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel FlipFlopColorMap
        {
            get
            {
                return this.flipFlopColorMap;
            }

            set
            {
                this.flipFlopColorMap = value;
                RaiseThisPropertyChanged();
            }
        }

        public IInventoryTextureDataModel EmissiveMap
        {
            get { return this.emissiveMap; }
            set { this.emissiveMap = value; RaiseThisPropertyChanged(); }
        }

        public IInventoryTextureDataModel SheenMap
        {
            get { return this.sheenMap; }
            set { this.sheenMap = value; RaiseThisPropertyChanged(); }
        }

        public IInventoryTextureDataModel SheenRoughnessMap
        {
            get { return this.sheenRoughnessMap; }
            set { this.sheenRoughnessMap = value; RaiseThisPropertyChanged(); }
        }

        public IInventoryTextureDataModel SpecularAmountMap
        {
            get { return this.specularAmountMap; }
            set { this.specularAmountMap = value; RaiseThisPropertyChanged(); }
        }

        public IInventoryTextureDataModel ClearCoatMap
        {
            get { return this.clearCoatMap; }
            set { this.clearCoatMap = value; RaiseThisPropertyChanged(); }
        }

        public IInventoryTextureDataModel ClearCoatRoughnessMap
        {
            get { return this.clearCoatRoughnessMap; }
            set { this.clearCoatRoughnessMap = value; RaiseThisPropertyChanged(); }
        }

        public IInventoryTextureDataModel ClearCoatNormalMap
        {
            get { return this.clearCoatNormalMap; }
            set { this.clearCoatNormalMap = value; RaiseThisPropertyChanged(); }
        }

        /// <summary>
        /// Gets or sets the Distilled Textures collection
        /// </summary>
        public Dictionary<TextureLookupType, TextureWrapper> DistTextures
        {
            // Returns the live dictionary, so edits made through it raise no notice; only
            // replacing the whole dictionary through the setter does.
            get
                {
                return _distilledTextures;
            }

            set
            {
                _distilledTextures = value;
                RaiseThisPropertyChanged();
            }
        }

        public ObservableList<IInventoryTextureDataModel> Textures
        {
            get
            {
                // Returns the live list; only replacing the list through the setter raises
                // Textures from this class.
                return this.textures;
            }

            set
            {
                this.textures = value;
                RaiseThisPropertyChanged();
            }
        }

        public List<TextureOperations> TextureOperationsList
        {
            // Not read anywhere else in this class; Clone gives the copy a new list holding the
            // same TextureOperations objects.
            get { return _textureOperationsList; }
            set { _textureOperationsList = value; RaiseThisPropertyChanged(); }
        }

        /// <summary>
        /// Per-channel operations properties follow the plain pattern: the getter returns the
        /// stored object and the setter stores it, null included, and notifies.
        /// </summary>
        public TextureOperations BumpTextureOperations
        {
            get
            {
                return this.bumpTextureOperations;
            }

            set
            {
                this.bumpTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations DisplacementTextureOperations
        {
            get
            {
                return this.displacementTextureOperations;
            }

            set
            {
                this.displacementTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations TransparencyTextureOperations
        {
            get
            {
                // Mirrors TransparencyMap: while the link reads true, readers get the diffuse
                // operations instead of the transparency ones.
                return this.LinkAlphaToDiffuse == true ? this.diffuseTextureOperations : this.transparencyTextureOperations;
            }

            // Unlike the TransparencyMap setter, this one is not blocked while linked. The value
            // is stored and notified, but readers keep getting the diffuse operations until the
            // link reads false.
            set
            {
                this.transparencyTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations SpecularTextureOperations
        {
            get
            {
                return this.specularTextureOperations;
            }

            set
            {
                this.specularTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations MetallicTextureOperations
        {
            get
            {
                return this.metallicTextureOperations;
            }

            set
            {
                this.metallicTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations RoughnessTextureOperations
        {
            get
            {
                return this.roughnessTextureOperations;
            }

            set
            {
                this.roughnessTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations DiffuseTextureOperations
        {
            get
            {
                return this.diffuseTextureOperations;
            }

            set
            {
                this.diffuseTextureOperations = value;
                RaiseThisPropertyChanged();
                // Same pattern as DiffuseMap: while linked, TransparencyTextureOperations returns
                // this object, so listeners on that property must refresh too. As there, the check
                // uses the link state after the assignment.
                if (this.LinkAlphaToDiffuse)
                {
                    this.RaisePropertyChanged("TransparencyTextureOperations");
                }
            }
        }

        public TextureOperations AnisotropicTextureOperations
        {
            get
            {
                return this.anisotropicTextureOperations;
            }

            set
            {
                this.anisotropicTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Operations for thin-film thickness; no texture slot in this class pairs with it.
        /// </summary>
        public TextureOperations ThinFilmThicknessTextureOperations
        {
            get
            {
                return this.thinFilmThicknessTextureOperations;
            }

            set
            {
                this.thinFilmThicknessTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations FlakeColorTextureOperations
        {
            get
            {
                return this.flakeColorTextureOperations;
            }

            set
            {
                this.flakeColorTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations FlakeCoverageTextureOperations
        {
            get
            {
                return this.flakeCoverageTextureOperations;
            }

            set
            {
                this.flakeCoverageTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations FlakeRoughnessTextureOperations
        {
            get
            {
                return this.flakeRoughnessTextureOperations;
            }

            set
            {
                this.flakeRoughnessTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations FlakeSizeTextureOperations
        {
            get
            {
                return this.flakeSizeTextureOperations;
            }

            set
            {
                this.flakeSizeTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations FlipFlopAmountTextureOperations
        {
            get
            {
                return this.flipFlopAmountTextureOperations;
            }

            set
            {
                this.flipFlopAmountTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations FlipFlopColorTextureOperations
        {
            get
            {
                return this.flipFlopColorTextureOperations;
            }

            set
            {
                this.flipFlopColorTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations AnisotropicRotationTextureOperations
        {
            get
            {
                return this.anisotropicRotationTextureOperations;
            }

            set
            {
                this.anisotropicRotationTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations ClearCoatTextureOperations
        {
            get
            {
                return this.clearcoatTextureOperations;
            }

            set
            {
                this.clearcoatTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations ClearCoatRoughnessTextureOperations
        {
            get
            {
                return this.clearcoatRoughnessTextureOperations;
            }

            set
            {
                this.clearcoatRoughnessTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }

        public TextureOperations ClearCoatNormalTextureOperations
        {
            get
            {
                return this.clearcoatNormalTextureOperations;
            }

            set
            {
                this.clearcoatNormalTextureOperations = value;
                RaiseThisPropertyChanged();
            }
        }


        /// <summary>
        /// Compact form of the same store-and-notify pattern used by the per-channel properties
        /// above.
        /// </summary>
        public TextureOperations EmissiveMapTextureOperations
        {
            get { return this.emissiveMapTextureOperations; }
            set { this.emissiveMapTextureOperations = value; RaiseThisPropertyChanged(); }
        }

        public TextureOperations SheenMapTextureOperations
        {
            get { return this.sheenMapTextureOperations; }
            set { this.sheenMapTextureOperations = value; RaiseThisPropertyChanged(); }
        }

        public TextureOperations SheenRoughnessMapTextureOperations
        {
            get { return this.sheenRoughnessMapTextureOperations; }
            set { this.sheenRoughnessMapTextureOperations = value; RaiseThisPropertyChanged(); }
        }

        public TextureOperations SpecularAmountMapTextureOperations
        {
            get { return this.specularAmountMapTextureOperations; }
            set { this.specularAmountMapTextureOperations = value; RaiseThisPropertyChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UV Tiling is Linked
        /// </summary>
        public bool LinkTiling
        {
            get
            {
                return this.linkTiling;
            }

            set
            {
                this.linkTiling = value;
                RaiseThisPropertyChanged();
            }
        }

        public bool LinkAlphaToDiffuse
        {
            // Effective link state: it needs both the stored flag and a diffuse map, so
            // transparency falls back to its own slot whenever there is no diffuse texture. For
            // example, flag true with DiffuseMap null reads false.
            get { return this.linkAlphaToDiffuse && this.DiffuseMap != null; }
            set
            {
                // Compares with the raw flag, not the getter. With the flag true and DiffuseMap
                // null the getter reads false, yet setting true again does nothing, because the
                // flag already holds true and no notices are raised.
                if (value != this.linkAlphaToDiffuse)
                {
                    this.linkAlphaToDiffuse = value;
                    // Turning the link on also sets the diffuse operations to take transparency
                    // from alpha. Turning it off leaves that setting unchanged. This line reads
                    // DiffuseTextureOperations, so that property must not be null when the link is
                    // enabled.
                    if (value)
                    {
                        DiffuseTextureOperations.EnableTransparencyFromAlpha = true;
                    }

                    // The TransparencyMap and TransparencyTextureOperations getters change their
                    // results with the link, so both are raised along with the flag itself.
                    RaiseThisPropertyChanged();
                    RaisePropertyChanged("TransparencyMap");
                    RaisePropertyChanged("TransparencyTextureOperations");
                }
            }
        }

        public bool BumpAsDisplacement
        {
            get
            {
                return this.bumpAsDisplacement;
            }

            set
            {
                // Stored and notified only; no logic in this class reads it.
                this.bumpAsDisplacement = value;
                RaiseThisPropertyChanged();
            }
        }

        public bool CanBeLiveUpdated
        {
            get
            {
                return this.canBeLiveUpdated;
            }

            set
            {
                // Stored and notified only; no logic in this class reads it.
                this.canBeLiveUpdated = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Read-only view of the animation list; change it through AddAnimation and
        /// RemoveAnimation.
        /// </summary>
        public IObservableEnumerable<IAnimationDataModel> Animations
        {
            get
            {
                return this.animations;
            }
        }

        public void AddAnimation(IAnimationDataModel animation)
        {
            // Does no null or duplicate check; LinkReferences filters out null entries, but
            // duplicates are yielded as often as they were added.
            this.animations.Add(animation);
        }

        public void RemoveAnimation(IAnimationDataModel animation)
        {
            // Delegates to the list's Remove; this class raises no notice of its own for animation
            // changes.
            this.animations.Remove(animation);
        }

        /// <summary>
        /// Lazy iterator, evaluated again on each enumeration. It yields animations first, then the
        /// named texture slots, then the layers of a multi-layer material, then the free textures.
        /// Only nulls are filtered, so one object can appear more than once, for example the
        /// diffuse map twice while linked or a map that also sits in Textures.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // Null animations that AddAnimation accepted are skipped here.
                foreach (IAnimationDataModel data in ((IEnumerable<IAnimationDataModel>)this.Animations).Where(a => a != null))
                {
                    yield return data;
                }

                if (this.DiffuseMap != null) yield return this.DiffuseMap;
                if (this.SpecularMap != null) yield return this.SpecularMap;
                if (this.MetallicMap != null) yield return this.MetallicMap;
                if (this.RoughnessMap != null) yield return this.RoughnessMap;
                // Read through the getter, so while the link is on this yields the diffuse map a
                // second time instead of transparencyMap.
                if (this.TransparencyMap != null) yield return this.TransparencyMap;
                if (this.BumpMap != null) yield return this.BumpMap;
                if (this.DisplacementMap != null) yield return this.DisplacementMap;
                if (this.AnisotropicMap != null) yield return this.AnisotropicMap;
                if (this.AnisotropicRotationMap != null) yield return this.AnisotropicRotationMap;
                if (this.ClearCoatMap != null) yield return this.ClearCoatMap;
                if (this.ClearCoatRoughnessMap != null) yield return this.ClearCoatRoughnessMap;
                if (this.ClearCoatNormalMap != null) yield return this.ClearCoatNormalMap;
                if (this.FlakeColorMap != null) yield return this.FlakeColorMap;
                if (this.FlakeCoverageMap != null) yield return this.FlakeCoverageMap;
                if (this.FlakeSizeMap != null) yield return this.FlakeSizeMap;
                if (this.FlakeRoughnessMap != null) yield return this.FlakeRoughnessMap;
                if (this.FlipFlopAmountMap != null) yield return this.FlipFlopAmountMap;
                if (this.FlipFlopColorMap != null) yield return this.FlipFlopColorMap;
                if (this.EmissiveMap != null) yield return this.EmissiveMap;
                if (this.SheenMap != null) yield return this.SheenMap;
                if (this.SheenRoughnessMap != null) yield return this.SheenRoughnessMap;
                if (this.SpecularAmountMap != null) yield return this.SpecularAmountMap;

                // Layer materials count as references too. Nulls are removed first and Distinct
                // then collapses repeats, so a sequence A, B, A, null yields A and B once each.
                if (this.Material is MultiLayerRuntimeMaterial)
                {
                    foreach (var mat in ((this.Material as MultiLayerRuntimeMaterial).MaterialSequence.Where(x => x != null)).Distinct())
                    {
                        yield return mat;
                    }
                }

                // Entries are yielded in list order; nulls are skipped.
                foreach (IInventoryTextureDataModel texture in this.Textures)
                {
                    if (texture != null)
                    {
                        yield return texture;
                    }
                }
            }
        }

        public override void RewriteHiddenReferences(IDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            // Only a MultiLayerRuntimeMaterial gets the mapping; for any other material, or none,
            // the call does nothing. The texture slots, Textures and animations are not remapped
            // here.
            if (this.Material is MultiLayerRuntimeMaterial)
            {
                ((MultiLayerRuntimeMaterial)this.Material).RewriteHiddenReferences(mapping);
            }
        }

        public override void RemoveHiddenReferences(IBaseDataModel baseDataModel)
        {
            // Removal is likewise passed only to a multi-layer material; the texture slots,
            // Textures and animations keep any reference to baseDataModel.
            if (this.Material is MultiLayerRuntimeMaterial)
            {
                ((MultiLayerRuntimeMaterial)this.Material).RemoveHiddenReferences(baseDataModel);
            }
        }

        /// <summary>
        /// Builds the copy from base.Clone, then replaces the shared state with copies: the
        /// animation list, the material, and every non-null per-channel operations object. After
        /// that it sets new containers for Textures, DistTextures and TextureOperationsList.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            // Throws InvalidCastException if base.Clone does not return an
            // InventoryMaterialDataModel.
            var newData = (InventoryMaterialDataModel)base.Clone(replaceGuid);

            // Gives the copy the list from the animation list's own Clone instead of the original
            // list reference.
            newData.animations = (ObservableList<IAnimationDataModel>)this.animations.Clone();

            // With a null material, the copy keeps whatever base.Clone produced for that field.
            if (material != null)
            {
                newData.material = (UserMaterial)this.material.Clone();
            }

            // Each of the 23 operations fields is cloned only when non-null; a null field stays as
            // base.Clone left it. These writes go to fields directly, so the copy raises no
            // notices for them. An operations field added later needs its own block here.
            if (this.bumpTextureOperations != null)
            {
                newData.bumpTextureOperations = (TextureOperations)this.bumpTextureOperations.Clone();
            }

            if (this.transparencyTextureOperations != null)
            {
                newData.transparencyTextureOperations = (TextureOperations)this.transparencyTextureOperations.Clone();
            }

            if (this.specularTextureOperations != null)
            {
                newData.specularTextureOperations = (TextureOperations)this.specularTextureOperations.Clone();
            }

            if (this.diffuseTextureOperations != null)
            {
                newData.diffuseTextureOperations = (TextureOperations)this.diffuseTextureOperations.Clone();
            }

            if (this.anisotropicTextureOperations != null)
            {
                newData.anisotropicTextureOperations = (TextureOperations)this.anisotropicTextureOperations.Clone();
            }

            if (this.anisotropicRotationTextureOperations != null)
            {
                newData.anisotropicRotationTextureOperations = (TextureOperations)this.anisotropicRotationTextureOperations.Clone();
            }

            if (this.metallicTextureOperations != null)
            {
                newData.metallicTextureOperations = (TextureOperations)this.metallicTextureOperations.Clone();
            }

            if (this.roughnessTextureOperations != null)
            {
                newData.roughnessTextureOperations = (TextureOperations)this.roughnessTextureOperations.Clone();
            }

            if (this.clearcoatTextureOperations != null)
            {
                newData.clearcoatTextureOperations = (TextureOperations)this.clearcoatTextureOperations.Clone();
            }

            if (this.sheenMapTextureOperations != null)
            {
                newData.sheenMapTextureOperations = (TextureOperations)this.sheenMapTextureOperations.Clone();
            }

            if (this.sheenRoughnessMapTextureOperations != null)
            {
                newData.sheenRoughnessMapTextureOperations = (TextureOperations)this.sheenRoughnessMapTextureOperations.Clone();
            }

            if (this.specularAmountMapTextureOperations != null)
            {
                newData.specularAmountMapTextureOperations = (TextureOperations)this.specularAmountMapTextureOperations.Clone();
            }

            if (this.clearcoatRoughnessTextureOperations != null)
            {
                newData.clearcoatRoughnessTextureOperations = (TextureOperations)this.clearcoatRoughnessTextureOperations.Clone();
            }

            if (this.clearcoatNormalTextureOperations != null)
            {
                newData.clearcoatNormalTextureOperations = (TextureOperations)this.clearcoatNormalTextureOperations.Clone();
            }

            if (this.flakeColorTextureOperations != null)
            {
                newData.flakeColorTextureOperations = (TextureOperations)this.flakeColorTextureOperations.Clone();
            }

            if (this.thinFilmThicknessTextureOperations != null)
            {
                // Thin-film operations are cloned like the others, even though no texture slot
                // pairs with them.
                newData.thinFilmThicknessTextureOperations = (TextureOperations)this.thinFilmThicknessTextureOperations.Clone();
            }

            if (this.flakeCoverageTextureOperations != null)
            {
                newData.flakeCoverageTextureOperations = (TextureOperations)this.flakeCoverageTextureOperations.Clone();
            }

            if (this.flakeRoughnessTextureOperations != null)
            {
                newData.flakeRoughnessTextureOperations = (TextureOperations)this.flakeRoughnessTextureOperations.Clone();
            }

            if (this.flakeSizeTextureOperations != null)
            {
                newData.flakeSizeTextureOperations = (TextureOperations)this.flakeSizeTextureOperations.Clone();
            }

            if (this.flipFlopAmountTextureOperations != null)
            {
                newData.flipFlopAmountTextureOperations = (TextureOperations)this.flipFlopAmountTextureOperations.Clone();
            }

            if (this.flipFlopColorTextureOperations != null)
            {
                newData.flipFlopColorTextureOperations = (TextureOperations)this.flipFlopColorTextureOperations.Clone();
            }

            if (this.emissiveMapTextureOperations != null)
            {
                newData.emissiveMapTextureOperations = (TextureOperations)this.emissiveMapTextureOperations.Clone();
            }

            if (this.displacementTextureOperations != null)
            {
                newData.displacementTextureOperations = (TextureOperations)this.displacementTextureOperations.Clone();
            }

            // These three assignments go through the property setters, so each raises a change
            // notice on the copy. The new Dictionary and List hold the same TextureWrapper and
            // TextureOperations instances as the original, so edits to those objects show in both
            // models.
            newData.Textures = new ObservableList<IInventoryTextureDataModel>(this.Textures);
            newData.DistTextures = new Dictionary<TextureLookupType, TextureWrapper>(this.DistTextures);
            newData.TextureOperationsList = new List<TextureOperations>(this.TextureOperationsList);

            // Texture slot fields, the flags and AssetHandle are not assigned here; the copy keeps
            // what base.Clone produced for them.
            return newData;
        }

        /// <summary>
        /// Gets the asset handle this datamodel references. 
        /// It may be null.
        /// </summary>
        public IAssetHandle AssetHandle { get; set; }

        /// <summary>
        /// Forces material property changed even if the material object is the same instance. Simplifies some updating.
        /// </summary>
        public void ForceMaterialPropertyChanged()
        {
            // Raises only Material; listeners of properties derived from the material, such as
            // LinkReferences, get no separate notice.
            this.RaisePropertyChanged("Material");
        }
    }
}
