using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Holds the renderer material of one decal and the texture lookup mappers linked into it.
    /// </summary>
    public class DecalMaterialMapData : ANodeMapData, IDecalMaterialMapData
    {
        private readonly IDocumentMapper documentMapper;

        public IDecalDataModel DecalDataModel { get; protected set; }

        public string MaterialName { get; protected set; }

        public MaterialImplInfo CurrentMaterialImpl { get; private set; }

        /// <summary>
        /// The current texture weave if the decal is textured.
        /// </summary>
        public TextureLookupMapper DecalTextureLookupMapper { get; private set; }

        /// <summary>
        /// The current texture weave if the decal has an opacity map.
        /// </summary>
        public TextureLookupMapper DecalOpacityLookupMapper { get; private set; }

        /// <summary>
        /// Diffuse lookup mapper for a multilayer material. Only created if the layer(s) in the material uses a diffuse texture.
        /// </summary>
        public TextureLookupMapper DecalDiffuseLookupMapper { get; private set; }

        /// <summary>
        /// Alpha lookup mapper for a multilayer material. Only created if the layer(s) in the material uses an alpha texture.
        /// </summary>
        public TextureLookupMapper DecalAlphaLookupMapper { get; private set; }

        /// <summary>
        /// Specular lookup mapper for a multilayer material. Only created if the layer(s) in the material uses a specular texture.
        /// </summary>
        public TextureLookupMapper DecalSpecularLookupMapper { get; private set; }

        /// <summary>
        /// Bump map lookup mapper for a multilayer material. Only created if the material uses a bump texture.
        /// </summary>
        public TextureLookupMapper DecalBumpLookupMapper { get; private set; }

        /// <summary>
        /// Generic lookup mapper for layers in a multilayer material that aren't being handled with a specific lookup weave.
        /// </summary>
        public Dictionary<string, TextureLookupMapper> DecalGenericLookupMappers { get; private set; }

        public DecalMaterialMapData(ITransactor transactor, IUniqueNamer uniqueNamer, IDocumentMapper documentMapper)
            : base(transactor, uniqueNamer)
        {
            this.documentMapper = documentMapper;
        }

        /// <summary>
        /// This method sets up all of the texture lookup/projection weave wappings for a decal. It also creates the decal's material.
        /// </summary>
        /// <param name="decal">The decal data model.</param>
        public void CreateData(IDecalDataModel decal, TextureLookupMapper decalTextureMapper,
            TextureLookupMapper decalOpacityMapper, TextureLookupMapper decalDiffuseLookup, TextureLookupMapper decalAlphaLookup,
            TextureLookupMapper decalSpecularLookup, TextureLookupMapper decalBumpLookup, ITransactionApi transactionApi)
        {
            DecalDataModel = decal;

            //Get any texture lookup mappers that we're going to need.
            DecalTextureLookupMapper = decalTextureMapper;
            DecalOpacityLookupMapper = decalOpacityMapper;
            DecalDiffuseLookupMapper = decalDiffuseLookup;
            DecalAlphaLookupMapper = decalAlphaLookup;
            DecalSpecularLookupMapper = decalSpecularLookup;
            DecalBumpLookupMapper = decalBumpLookup;

            // The name is made unique so decals with equal names do not share one material
            // declaration.
            MaterialName = UniqueNamer.MakeUnique(decal.Name + "_material_material");

            UserMaterial newMaterial = null;

            // A material set on the decal is used only when decal appearance is on; otherwise the
            // default below is used.
            if (decal.Material != null && decal.EnableDecalAppearance)
            {
                newMaterial = decal.Material.Material;
            }

            newMaterial = MaterialConverter.ConvertMultiLayerMaterialToUserMaterial(newMaterial);

            if (newMaterial == null)
            {
                // We don't have one, but we need to give something back just to give something back.
                // To avoid UI madness, just return a 100% white Ds PBR Matte material.
                string matePbrMaterialId = DsPbrMaterialDefinitionParser.DefaultMaterialId;
                newMaterial = new DsPbrMaterial
                {
                    IsPredefined = true,
                    MaterialSubType = matePbrMaterialId,
                    MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(matePbrMaterialId)
                };

                // Parameters are first filled from the definition's defaults, then diffuse is
                // forced to white and roughness to 1, giving a fully rough white material.
                var newDsPbr = (DsPbrMaterial)newMaterial;
                newDsPbr.CopyDefaultsToMaterialParameters();
                newDsPbr.SetValue(DsPbrMaterial.DiffuseMapParameterName, Color3F.White);
                newDsPbr.SetValue(DsPbrMaterial.RoughnessMapParameterName, 1.0f);
            }

            // The shader graph has to be declared under MaterialName before any texture link can
            // name it.
            CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial(null, null, newMaterial, false, false);

            transactionApi.DeclareShaderGraph(MaterialName, CurrentMaterialImpl.shaderGraph);

            // The diffuse texture is linked only when the decal shows its texture.
            if (DecalDataModel.ShowDecalTexture && decalTextureMapper != null)
            {
                decalTextureMapper.ResetLink(MaterialName, CurrentMaterialImpl.DiffuseTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.DiffuseTextureParameter),
                    transactionApi);
            }

            if (decalOpacityMapper != null)
            {
                decalOpacityMapper.ResetLink(MaterialName, CurrentMaterialImpl.TransparencyTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.TransparencyTextureParameter),
                    transactionApi);
            }
        }

        /// <summary>
        /// Does nothing when the material has no transparency parameter or when the change is under
        /// 0.001, so 0.5 to 0.5005 sends nothing to the renderer.
        /// </summary>
        public void UpdateOpacity(float newopacity, bool doAssign, ITransactionApi trans)
        {
            if (string.IsNullOrEmpty(CurrentMaterialImpl.TransparencyTextureParameter))
            {
                // Opacity not supported on that material.
                return;
            }

            float opacity = CurrentMaterialImpl.shaderGraph.HasEntry(CurrentMaterialImpl.TransparencyTextureParameter)
                ? CurrentMaterialImpl.shaderGraph.GetFloat(CurrentMaterialImpl.TransparencyTextureParameter)
                : 1.0f;

            if (MathHelpers.IsWithinEpsilon(opacity, newopacity, 0.001f))
            {
                return;
            }

            opacity = newopacity;

            // The local shader graph is always updated, so a later AssignTextureLinks or
            // ModifyShaderGraph carries the new value even when doAssign is false.
            CurrentMaterialImpl.shaderGraph.AssignAttribute(CurrentMaterialImpl.TransparencyTextureParameter,
                opacity);

            // We are splitting this operation to ensure that we don't lag the UI thread with a modification call (which will wait on Raytrace2.0).
            // Instead we reset the opacity attribute so that the next call (AssignTextureLinks) don't overwrite what we just applied to the material.
            if (doAssign)
            {
                var attributeSet = new AttributeSet();
                attributeSet.AssignAttribute(CurrentMaterialImpl.TransparencyTextureParameter,
                    opacity);
                trans.ModifyAttributes(MaterialName, attributeSet);
            }
        }

        public void SetDecalTextures(TextureLookupMapper decalTextureMapper, TextureLookupMapper decalOpacityMapper,
            TextureLookupMapper decalDiffuseLookup, TextureLookupMapper decalAlphaLookup, TextureLookupMapper decalSpecularLookup,
            TextureLookupMapper decalBumpLookupMapper)
        {
            SetDecalTextures(decalTextureMapper, decalOpacityMapper, decalDiffuseLookup, decalAlphaLookup, decalSpecularLookup,
                decalBumpLookupMapper, null);
        }

        /// <summary>
        /// Old links are removed before the new mappers are stored and linked, so no old mapper
        /// stays attached to the material.
        /// </summary>
        public void SetDecalTextures(TextureLookupMapper decalTextureMapper, TextureLookupMapper decalOpacityMapper,
            TextureLookupMapper decalDiffuseLookup, TextureLookupMapper decalAlphaLookup, TextureLookupMapper decalSpecularLookup,
            TextureLookupMapper decalBumpLookupMapper, Dictionary<string, TextureLookupMapper> decalGenericLookups)
        {
            using (ITransactionApi trans = PushTransaction())
            {
                if (DecalTextureLookupMapper != null)
                {
                    DecalTextureLookupMapper.Unlink(trans);
                }
                if (DecalOpacityLookupMapper != null)
                {
                    DecalOpacityLookupMapper.Unlink(trans);
                }
                if (DecalDiffuseLookupMapper != null)
                {
                    DecalDiffuseLookupMapper.Unlink(trans);
                }
                if (DecalAlphaLookupMapper != null)
                {
                    DecalAlphaLookupMapper.Unlink(trans);
                }
                if (DecalSpecularLookupMapper != null)
                {
                    DecalSpecularLookupMapper.Unlink(trans);
                }
                if (DecalBumpLookupMapper != null)
                {
                    DecalBumpLookupMapper.Unlink(trans);
                }
                if (DecalGenericLookupMappers != null)
                {
                    foreach (string s in DecalGenericLookupMappers.Keys)
                        DecalGenericLookupMappers[s].Unlink(trans);
                }

                DecalTextureLookupMapper = decalTextureMapper;
                DecalOpacityLookupMapper = decalOpacityMapper;
                DecalDiffuseLookupMapper = decalDiffuseLookup;
                DecalAlphaLookupMapper = decalAlphaLookup;
                DecalSpecularLookupMapper = decalSpecularLookup;
                DecalBumpLookupMapper = decalBumpLookupMapper;
                // A null dictionary means no generic lookups; the six-argument overload always
                // passes null.
                DecalGenericLookupMappers = decalGenericLookups;

                AssignTextureLinks(trans);
            }
        }

        /// <summary>
        /// Tells the decal material to reevaluate its shader graph properties in case of a material change. Called by
        /// the mapper in decal material data on change. May result in a newly declared shader graph in raytrace2.0
        /// which is why a reassign is needed by the parent.
        /// </summary>
        public bool RebuildShader(bool assignTextureLinks = true)
        {
            using (ITransactionApi trans = PushTransaction())
            {
                //Determine which user material we need to apply to the decal.
                UserMaterial newMaterial = null;

                if (DecalDataModel.Material != null && DecalDataModel.EnableDecalAppearance)
                {
                    newMaterial = DecalDataModel.Material.Material;
                }

                newMaterial = MaterialConverter.ConvertMultiLayerMaterialToUserMaterial(newMaterial);

                if (newMaterial == null)
                {
                    // The fallback here is the same white Ds PBR default used in CreateData.
                    string matePbrMaterialId = DsPbrMaterialDefinitionParser.DefaultMaterialId;
                    newMaterial = new DsPbrMaterial
                    {
                        IsPredefined = true,
                        MaterialSubType = matePbrMaterialId,
                        MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(matePbrMaterialId)
                    };
                    var newDsPbr = (DsPbrMaterial)newMaterial;
                    newDsPbr.CopyDefaultsToMaterialParameters();
                    newDsPbr.SetValue(DsPbrMaterial.DiffuseMapParameterName, Color3F.White);
                    newDsPbr.SetValue(DsPbrMaterial.RoughnessMapParameterName, 1.0f);
                }

                MaterialImplInfo oimp = CurrentMaterialImpl;
                CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial(null, null, newMaterial, false, false);

                bool didRedeclare = false;
                // A different shader graph declaration cannot be modified in place, so the old
                // material is deleted and a new one is declared under a fresh unique name;
                // otherwise only the attributes are modified.
                if (CurrentMaterialImpl.shaderGraph != null &&
                    oimp.shaderGraph.ShaderGraphDecl != CurrentMaterialImpl.shaderGraph.ShaderGraphDecl)
                {
                    trans.Delete(MaterialName);
                    MaterialName = UniqueNamer.MakeUnique(DecalDataModel.Name + "_material_material");
                    trans.DeclareShaderGraph(MaterialName, CurrentMaterialImpl.shaderGraph);
                    didRedeclare = true;
                }
                else
                {
                    trans.ModifyShaderGraph(MaterialName, CurrentMaterialImpl.shaderGraph);
                }

                // Links are never reassigned for generic MDL materials.
                if (assignTextureLinks && !(newMaterial is GenericMdlMaterial))
                {
                    AssignTextureLinks(trans);
                }

                return didRedeclare;
            }
        }

        /// <summary>
        /// Assign LorbeTra Texture Weaves between decal projections and documents. This function will be called whether any of the texture weaves are being newly created
        /// or whether they already exist and have been updated. This function will be responsible for making sure the right textures are assigned as well. If a specific
        /// weave does not exist (such as if a Decal doesn't use an Alpha map), then it shouldn't do anything for that weave. It also won't remove textures from any
        /// slots that are no longer defined. It should be guaranteed that if this is called that a weave has been modified, so the textures need to be readded.
        /// </summary>
        private void AssignTextureLinks(ITransactionApi trans)
        {
            if (DecalDataModel.ShowDecalTexture && DecalTextureLookupMapper != null)
            {
                DecalTextureLookupMapper.ResetLink(MaterialName, CurrentMaterialImpl.DiffuseTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.DiffuseTextureParameter),
                    trans);
            }

            if (DecalOpacityLookupMapper != null)
            {
                DecalOpacityLookupMapper.ResetLink(MaterialName, CurrentMaterialImpl.TransparencyTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.TransparencyTextureParameter),
                    trans);
            }

            if (DecalDiffuseLookupMapper != null)
            {
                DecalDiffuseLookupMapper.ResetLink(MaterialName, CurrentMaterialImpl.DiffuseTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.DiffuseTextureParameter),
                    trans);
            }

            if (DecalAlphaLookupMapper != null)
            {
                DecalAlphaLookupMapper.ResetLink(MaterialName, CurrentMaterialImpl.TransparencyTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.TransparencyTextureParameter),
                    trans);
            }

            if (DecalSpecularLookupMapper != null)
            {
                DecalSpecularLookupMapper.ResetLink(MaterialName, CurrentMaterialImpl.SpecularTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.SpecularTextureParameter),
                    trans);
            }

            if (DecalBumpLookupMapper != null)
            {
                // The bump mapper is linked through the transparency parameter and colour, just
                // like the opacity and alpha mappers.
                DecalBumpLookupMapper.ResetLink(MaterialName, CurrentMaterialImpl.TransparencyTextureParameter,
                    CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                    CurrentMaterialImpl.BumpEnableParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.TransparencyTextureParameter),
                    trans);
            }

            if (DecalGenericLookupMappers != null)
            {
                foreach (string s in DecalGenericLookupMappers.Keys)
                {
                    // Each generic mapper is linked to the parameter named by its dictionary key.
                    DecalGenericLookupMappers[s].ResetLink(MaterialName, s,
                        CurrentMaterialImpl.BumpTextureParameter, CurrentMaterialImpl.DisplacementTextureParameter,
                        CurrentMaterialImpl.BumpEnableParameter,
                        CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(s),
                        trans);
                }
            }
        }

        /// <summary>
        /// Destroys all Raytrace objects created for this data instance, including the decal material and all texture weaves.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            // Each mapper is destroyed and then set to null, so a later SetDecalTextures does not
            // unlink destroyed mappers.
            DecalTextureLookupMapper?.Destroy(trans);
            DecalOpacityLookupMapper?.Destroy(trans);
            DecalDiffuseLookupMapper?.Destroy(trans);
            DecalAlphaLookupMapper?.Destroy(trans);
            DecalSpecularLookupMapper?.Destroy(trans);
            DecalBumpLookupMapper?.Destroy(trans);
            if (DecalGenericLookupMappers != null)
            {
                foreach (string s in DecalGenericLookupMappers.Keys)
                    DecalGenericLookupMappers[s].Destroy(trans);
            }

            DecalTextureLookupMapper = null;
            DecalOpacityLookupMapper = null;
            DecalDiffuseLookupMapper = null;
            DecalAlphaLookupMapper = null;
            DecalSpecularLookupMapper = null;
            DecalBumpLookupMapper = null;
            DecalGenericLookupMappers = null;

            // MaterialName is cleared after deletion, so the name is not used again for this
            // instance.
            trans.Delete(MaterialName);
            MaterialName = string.Empty;
        }
    }
}
