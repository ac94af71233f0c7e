using System;
using System.ComponentModel;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Maps the material of a decal: builds the texture lookups of the decal's image, its transparency mask and
    /// the textured channels of its material, hands them to the decal material data, and keeps both in line
    /// with the decal and its material while mapping.
    /// </summary>
    public class DecalMaterialMapUpdater : ANodeMapUpdater, IDecalMaterialMapUpdater
    {
        private readonly IContext context;
        private readonly IDocumentMapper documentMapper;
        private IInventoryMaterialDataModel hookedMaterial;
        private bool isForEmissiveDecal;
        private TextureLookupMapper[] lookups = new TextureLookupMapper[6];

        public DecalMaterialMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDocumentMapper documentMapper)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.documentMapper = documentMapper;
        }

        /// <summary>
        /// Raised when the decal's material was declared anew, so the decal has to be assigned it again.
        /// </summary>
        public event EventHandler ReassignMaterialRequiredEvent;

        public IDecalDataModel DecalDataModel { get; private set; }

        public IDecalMaterialMapData DecalMaterialMapData { get; private set; }

        public void Initialize(IDecalDataModel decalDataModel, ITransactionApi transaction, bool isForEmissiveDecal = false)
        {
            DecalDataModel = decalDataModel;
            this.isForEmissiveDecal = isForEmissiveDecal;
            DecalMaterialMapData = context.Get<IDecalMaterialMapData>();
            lookups = MapLookups(transaction);
            DecalMaterialMapData.CreateData(DecalDataModel, lookups[0], lookups[1], lookups[2], lookups[3], lookups[4], lookups[5], transaction);
            DecalMaterialMapData.UpdateOpacity(DecalDataModel.Opacity, true, transaction);
        }

        public override void StartMapping()
        {
            if (IsMapping)
            {
                return;
            }

            IsMapping = true;
            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            HookMaterial();
            ForEachLookup(l => l.StartMapping());
        }

        public override void CeaseMapping()
        {
            if (!IsMapping)
            {
                return;
            }

            IsMapping = false;
            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            UnhookMaterial();
            ForEachLookup(l => l.CeaseMapping());
        }

        public override void Destroy(ITransactionApi trans)
        {
            CeaseMapping();
            DecalMaterialMapData?.Destroy(trans);
            DecalMaterialMapData = null;
        }

        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IDecalDataModel.Material):
                    UnhookMaterial();
                    HookMaterial();
                    RebuildTextures();
                    RebuildShader();
                    break;
                case nameof(IDecalDataModel.EnableDecalAppearance):
                    RebuildShader();
                    break;
                case nameof(IDecalDataModel.Texture):
                case nameof(IDecalDataModel.TextureOperations):
                case nameof(IDecalDataModel.TransparencyTexture):
                case nameof(IDecalDataModel.InvertTransparencyTexture):
                case nameof(IDecalDataModel.ShowDecalTexture):
                case nameof(IDecalDataModel.BumpMapDecal):
                    RebuildTextures();
                    break;
                case nameof(IDecalDataModel.Opacity):
                    using (ITransactionApi t = PushTransaction())
                    {
                        DecalMaterialMapData.UpdateOpacity(DecalDataModel.Opacity, true, t);
                    }

                    break;
            }
        }

        /// <summary>
        /// A change of the decal's material: a change of its maps rebuilds the lookups, any other the shader.
        /// </summary>
        private void Material_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var name = e.PropertyName ?? string.Empty;
            if (name.EndsWith("Map") || name.EndsWith("TextureOperations"))
            {
                RebuildTextures();
            }
            else
            {
                RebuildShader();
            }
        }

        private void RebuildShader()
        {
            if (DecalMaterialMapData.RebuildShader())
            {
                ReassignMaterialRequiredEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// New lookups replace the old ones, which are destroyed once the material data has unlinked them.
        /// </summary>
        private void RebuildTextures()
        {
            using (ITransactionApi t = PushTransaction())
            {
                var old = lookups;
                lookups = MapLookups(t);
                DecalMaterialMapData.SetDecalTextures(lookups[0], lookups[1], lookups[2], lookups[3], lookups[4], lookups[5]);
                foreach (var lookup in old)
                {
                    lookup?.Destroy(t);
                }

                if (IsMapping)
                {
                    ForEachLookup(l => l.StartMapping());
                }
            }
        }

        /// <summary>
        /// The lookups of the decal's image and mask and of its material's diffuse, transparency, specular
        /// and (for a bump mapping decal) bump maps, in the order the decal material data takes them.
        /// </summary>
        private TextureLookupMapper[] MapLookups(ITransactionApi transaction)
        {
            var material = DecalDataModel.Material;
            var mask = new TextureOperations { EnableInversion = DecalDataModel.InvertTransparencyTexture };
            return new[]
            {
                MapLookup(DecalDataModel.Texture, DecalDataModel.TextureOperations, TextureLookupType.Diffuse, transaction),
                MapLookup(DecalDataModel.TransparencyTexture, mask, TextureLookupType.Opacity, transaction),
                MapLookup(material?.DiffuseMap, material?.DiffuseTextureOperations, TextureLookupType.Diffuse, transaction),
                MapLookup(material?.TransparencyMap, material?.TransparencyTextureOperations, TextureLookupType.Opacity, transaction),
                MapLookup(material?.SpecularMap, material?.SpecularTextureOperations, TextureLookupType.Specular, transaction),
                DecalDataModel.BumpMapDecal ? MapLookup(material?.BumpMap, material?.BumpTextureOperations, TextureLookupType.BumpMap, transaction) : null
            };
        }

        /// <summary>
        /// A lookup of the texture, declared but not yet linked: the decal material data links it once its
        /// material is declared. Null without a texture.
        /// </summary>
        private TextureLookupMapper MapLookup(IInventoryTextureDataModel texture, TextureOperations operations, TextureLookupType lookupType, ITransactionApi transaction)
        {
            if (texture == null)
            {
                return null;
            }

            var lookup = new TextureLookupMapper(true, context, Transactor, UniqueNamer, documentMapper);
            lookup.MapTextureAssignment(texture, null, operations ?? new TextureOperations(), lookupType, null, null, null, null, null, Color3F.White, false, transaction,
                null, null, isForEmissiveDecal);
            return lookup;
        }

        private void HookMaterial()
        {
            hookedMaterial = DecalDataModel.Material;
            if (hookedMaterial != null)
            {
                hookedMaterial.PropertyChanged += Material_PropertyChanged;
            }
        }

        private void UnhookMaterial()
        {
            if (hookedMaterial != null)
            {
                hookedMaterial.PropertyChanged -= Material_PropertyChanged;
            }

            hookedMaterial = null;
        }

        private void ForEachLookup(Action<TextureLookupMapper> action)
        {
            foreach (var lookup in lookups)
            {
                if (lookup != null)
                {
                    action(lookup);
                }
            }
        }
    }
}
