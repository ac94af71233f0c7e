/*
 * Keeps a decal's renderer material and its texture lookups in step with the decal and with the
 * decal's inventory material. Initialize gets material data from the context, declares the
 * material with no lookups, sends the opacity and then maps the lookups. StartMapping subscribes
 * to the decal and its material and starts each lookup, and CeaseMapping undoes that. A property
 * change leads either to a shader rebuild, which raises ReassignMaterialRequiredEvent when the
 * material was declared again under a new name, or to a lookup rebuild, which maps new lookups
 * before destroying the old ones.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Declares the material of a decal through its material data, with the texture lookups of the decal's
    /// image and transparency mask and of its material's diffuse, transparency, specular and (for a bump
    /// mapping decal) bump maps, and keeps them in line with the decal and its material while mapping.
    /// </summary>
    public class DecalMaterialMapUpdater : ANodeMapUpdater, IDecalMaterialMapUpdater
    {
        private readonly IContext context;
        private readonly IDocumentMapper documentMapper;
        private readonly IUserSettings userSettings;
        /// <summary>
        /// The material whose PropertyChanged is subscribed. It is stored so the handler can be
        /// removed from it after the decal's Material already returns a different object.
        /// </summary>
        private IInventoryMaterialDataModel watchedMaterial;
        /// <summary>
        /// Slots 0 to 5 hold the decal image, the decal mask, and the material's diffuse,
        /// transparency, specular and bump lookups. A null slot means there is no texture.
        /// MapLookups replaces the whole array.
        /// </summary>
        private TextureLookupMapper[] lookups = new TextureLookupMapper[6];

        public DecalMaterialMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDocumentMapper documentMapper, IUserSettings userSettings)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.documentMapper = documentMapper;
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Raised only when the material data's RebuildShader returns true. Listeners must point
        /// their instances at the new MaterialName.
        /// </summary>
        public event EventHandler ReassignMaterialRequiredEvent;

        public IDecalDataModel DecalDataModel { get; private set; }

        public IDecalMaterialMapData DecalMaterialMapData { get; private set; }

        /// <summary>
        /// The material is declared first, so that the lookups can be linked to it.
        /// </summary>
        public void Initialize(IDecalDataModel decalDataModel, ITransactionApi transaction)
        {
            DecalDataModel = decalDataModel;
            DecalMaterialMapData = context.Get<IDecalMaterialMapData>();
            // Passing all lookups as null declares the bare material first. A bump lookup needs
            // MaterialName, which exists only after CreateData.
            DecalMaterialMapData.CreateData(decalDataModel, null, null, null, null, null, null, transaction);
            // An opacity of about 1 writes nothing, because the data's stored opacity starts at 1.
            DecalMaterialMapData.UpdateOpacity(decalDataModel.Opacity, true, transaction);
            MapLookups(transaction);
        }

        public override void StartMapping()
        {
            // Without this guard, a second call would subscribe the handlers twice.
            if (IsMapping)
            {
                return;
            }

            IsMapping = true;
            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            WatchMaterial(DecalDataModel.Material);
            // Lookups made in Initialize are not started there, because IsMapping is still false.
            // They start here.
            foreach (var lookup in lookups.Where(l => l != null))
            {
                lookup.StartMapping();
            }
        }

        public override void CeaseMapping()
        {
            if (!IsMapping)
            {
                return;
            }

            IsMapping = false;
            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            // Passing null only removes the handler from the current material.
            WatchMaterial(null);
            foreach (var lookup in lookups.Where(l => l != null))
            {
                lookup.CeaseMapping();
            }
        }

        /// <summary>
        /// The material data destroys the lookups with the material.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            // Mapping stops first, so no handler fires on a destroyed material.
            CeaseMapping();
            DecalMaterialMapData.Destroy(trans);
        }

        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IDecalDataModel.Material):
                    WatchMaterial(DecalDataModel.Material);
                    // The shader is rebuilt before the lookups, so a new bump lookup targets the
                    // name the material has after any redeclaration.
                    RebuildShader();
                    RebuildLookups();
                    break;
                case nameof(IDecalDataModel.EnableDecalAppearance):
                    // This flag only chooses between the decal's material and the default white
                    // matte, so the lookups stay as they are.
                    RebuildShader();
                    break;
                case nameof(IDecalDataModel.Texture):
                case nameof(IDecalDataModel.TextureOperations):
                case nameof(IDecalDataModel.TransparencyTexture):
                case nameof(IDecalDataModel.InvertTransparencyTexture):
                case nameof(IDecalDataModel.ShowDecalTexture):
                case nameof(IDecalDataModel.BumpMapDecal):
                    // Each of these is an input to MapLookups.
                    RebuildLookups();
                    break;
                case nameof(IDecalDataModel.Opacity):
                    // The value goes to the renderer in its own transaction. Changes under 0.001
                    // are dropped by UpdateOpacity.
                    using (var trans = PushTransaction())
                    {
                        DecalMaterialMapData.UpdateOpacity(DecalDataModel.Opacity, true, trans);
                    }

                    break;
            }
        }

        /// <summary>
        /// A change of one of the material's maps maps the lookups again; any other change its shader.
        /// </summary>
        private void Material_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For example, DiffuseMap and BumpTextureOperations remap the lookups. A null name,
            // which covers all properties, rebuilds the shader.
            if (e.PropertyName != null && (e.PropertyName.EndsWith("Map") || e.PropertyName.EndsWith("TextureOperations")))
            {
                RebuildLookups();
            }
            else
            {
                RebuildShader();
            }
        }

        private void WatchMaterial(IInventoryMaterialDataModel material)
        {
            if (watchedMaterial != null)
            {
                watchedMaterial.PropertyChanged -= Material_PropertyChanged;
            }

            watchedMaterial = material;
            if (watchedMaterial != null)
            {
                watchedMaterial.PropertyChanged += Material_PropertyChanged;
            }
        }

        private void RebuildShader()
        {
            if (DecalMaterialMapData.RebuildShader())
            {
                ReassignMaterialRequiredEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        private void RebuildLookups()
        {
            using (var trans = PushTransaction())
            {
                // The old array is kept because MapLookups overwrites the field. SetDecalTextures
                // unlinks the old lookups, and they are destroyed here in the same transaction.
                var replaced = lookups;
                MapLookups(trans);
                foreach (var lookup in replaced.Where(l => l != null))
                {
                    lookup.Destroy(trans);
                }
            }
        }

        /// <summary>
        /// The decal's image and mask, then its material's diffuse, transparency, specular and bump maps, in the
        /// order the material data takes them; it links them into the decal's material.
        /// </summary>
        private void MapLookups(ITransactionApi transaction)
        {
            var material = DecalDataModel.Material;
            // The order must match the parameters of SetDecalTextures. Lookups that share a
            // parameter are linked in slot order, so when the decal has a Texture and its material
            // has a DiffuseMap, slot 2 is linked after slot 0. Slot 5 stays null unless
            // BumpMapDecal is set.
            lookups = new[]
            {
                MapLookup(DecalDataModel.Texture, DecalDataModel.TextureOperations, TextureLookupType.Diffuse, transaction),
                MapLookup(DecalDataModel.TransparencyTexture, new TextureOperations { EnableInversion = DecalDataModel.InvertTransparencyTexture }, TextureLookupType.Opacity, transaction),
                MapLookup(material?.DiffuseMap, material?.DiffuseTextureOperations, TextureLookupType.Diffuse, transaction),
                MapLookup(material?.TransparencyMap, material?.TransparencyTextureOperations, TextureLookupType.Opacity, transaction),
                MapLookup(material?.SpecularMap, material?.SpecularTextureOperations, TextureLookupType.Specular, transaction),
                DecalDataModel.BumpMapDecal ? MapLookup(material?.BumpMap, material?.BumpTextureOperations, TextureLookupType.BumpMap, transaction) : null
            };
            DecalMaterialMapData.SetDecalTextures(lookups[0], lookups[1], lookups[2], lookups[3], lookups[4], lookups[5]);
            // When mapping is off, the new lookups are started by StartMapping later.
            if (IsMapping)
            {
                foreach (var lookup in lookups.Where(l => l != null))
                {
                    lookup.StartMapping();
                }
            }
        }

        /// <summary>
        /// A bump lookup links itself to the bump of the material it is given, so it is given the decal's; the
        /// others are linked by the material data.
        /// </summary>
        private TextureLookupMapper MapLookup(IInventoryTextureDataModel texture, TextureOperations operations, TextureLookupType lookupType, ITransactionApi transaction)
        {
            // A missing texture gives a null slot, which every null filter here skips.
            if (texture == null)
            {
                return null;
            }

            var lookup = new TextureLookupMapper(Transactor, UniqueNamer, documentMapper, userSettings);
            // Only a bump lookup gets the material name. The other types pass null and are linked
            // by the material data.
            var material = lookupType == TextureLookupType.BumpMap ? DecalMaterialMapData.MaterialName : null;
            // Operations is null when the decal has no material, so a default TextureOperations is
            // used instead. White is the fallback color.
            lookup.MapTextureAssignment(texture, null, operations ?? new TextureOperations(), lookupType, material, null, Color3F.White, false, transaction);
            return lookup;
        }
    }
}
