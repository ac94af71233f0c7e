/*
 * Builds and maintains the renderer material for one decal. CreateData stores six texture lookup
 * mappers and chooses the decal's own material or a white matte fallback. It then builds a shader
 * graph, declares it under a unique name and links the texture and opacity lookups. Later,
 * RebuildShader rebuilds the graph from the model, SetDecalTextures swaps the lookup mappers and
 * relinks them, and UpdateOpacity pushes a new cutout opacity. MaterialName and
 * CurrentMaterialImpl are shared by all of these, so CreateData has to run before any of the
 * others, and Destroy unlinks nothing but destroys the mappers and deletes the material.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DecalMaterialMapData : ANodeMapData, IDecalMaterialMapData
    {
        private readonly IDocumentMapper documentMapper;

        public DecalMaterialMapData(ITransactor transactor, IUniqueNamer uniqueNamer, IDocumentMapper documentMapper)
            : base(transactor, uniqueNamer)
        {
            this.documentMapper = documentMapper;
        }

        public IDecalDataModel DecalDataModel { get; protected set; }

        /// <summary>
        /// This is the renderer name of the declared shader graph; RebuildShader can replace it, so
        /// callers should read it again after a rebuild.
        /// </summary>
        public string MaterialName { get; protected set; }

        /// <summary>
        /// Holds the built shader graph together with the parameter names that the lookup mappers
        /// link to.
        /// </summary>
        public MaterialImplInfo CurrentMaterialImpl { get; private set; }

        /// <summary>
        /// Any of the six mappers may be null, and each is checked before use.
        /// </summary>
        public TextureLookupMapper DecalTextureLookupMapper { get; private set; }
        public TextureLookupMapper DecalOpacityLookupMapper { get; private set; }
        public TextureLookupMapper DecalDiffuseLookupMapper { get; private set; }
        public TextureLookupMapper DecalAlphaLookupMapper { get; private set; }
        public TextureLookupMapper DecalSpecularLookupMapper { get; private set; }
        public TextureLookupMapper DecalBumpLookupMapper { get; private set; }

        /// <summary>
        /// The last opacity that was applied. It starts at 1.0, so a first UpdateOpacity call with
        /// 1.0 changes nothing.
        /// </summary>
        private float opacity = 1.0f;

        public void CreateData(
            IDecalDataModel decal,
            TextureLookupMapper decalTextureMapper,
            TextureLookupMapper decalOpacityMapper,
            TextureLookupMapper decalDiffuseLookup,
            TextureLookupMapper decalAlphaLookup,
            TextureLookupMapper decalSpecularLookup,
            TextureLookupMapper decalBumpLookup,
            ITransactionApi transactionApi)
        {
            this.DecalDataModel = decal;
            this.DecalTextureLookupMapper = decalTextureMapper;
            this.DecalOpacityLookupMapper = decalOpacityMapper;
            this.DecalDiffuseLookupMapper = decalDiffuseLookup;
            this.DecalAlphaLookupMapper = decalAlphaLookup;
            this.DecalSpecularLookupMapper = decalSpecularLookup;
            this.DecalBumpLookupMapper = decalBumpLookup;

            // The base name is the decal's name plus a fixed suffix, and the namer turns it into a
            // unique one.
            this.MaterialName = this.UniqueNamer.MakeUnique(this.DecalDataModel.Name + "_material_material");

            UserMaterial mat = null;
            // The decal's material is used only when one is assigned and decal appearance is
            // enabled; otherwise null goes into the converter.
            if (this.DecalDataModel.Material != null && this.DecalDataModel.EnableDecalAppearance)
            {
                mat = this.DecalDataModel.Material.Material;
            }

            mat = MaterialConverter.ConvertMultiLayerMaterialToUserMaterial(mat);

            // if still doesn't exist - use default white color material
            if (mat == null)
            {
                mat = new MatteMaterial() { DiffuseColor = Color3F.White };
            }

            this.CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial(null, mat, false, false);

            transactionApi.DeclareShaderGraph(this.MaterialName, this.CurrentMaterialImpl.shaderGraph);

            // Only the main texture and opacity mappers are linked at creation; the other four are
            // stored here and linked later by AssignTextureLinks.
            if (this.DecalDataModel.ShowDecalTexture && decalTextureMapper != null)
            {
                // The link is given the material name, the target parameter and that parameter's
                // current colour read from the graph.
                decalTextureMapper.ResetLink(
                    this.MaterialName,
                    this.CurrentMaterialImpl.diffuseTextureParameter,
                    this.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.CurrentMaterialImpl.diffuseTextureParameter),
                    transactionApi);
            }

            if (decalOpacityMapper != null)
            {
                decalOpacityMapper.ResetLink(
                    this.MaterialName,
                    this.CurrentMaterialImpl.transparencyTextureParameter,
                    this.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.CurrentMaterialImpl.transparencyTextureParameter),
                    transactionApi);
            }
        }

        public void UpdateOpacity(float newopacity, bool doAssign, ITransactionApi trans)
        {
            // The change is ignored when it is within 0.001. Example: from 1.0, a new value of
            // 0.9995 is ignored, but 0.998 is applied.
            if (MathHelpers.IsWithinEpsilon(this.opacity, newopacity, 0.001f)) return;

            this.opacity = newopacity;
            this.CurrentMaterialImpl.shaderGraph.AssignAttribute("cutout_opacity", this.opacity);

            // When doAssign is false, only the local graph and the cached value change, and a
            // later call with the same value returns early without pushing it to the renderer.
            if (doAssign)
            {
                AttributeSet attributes = new AttributeSet();
                attributes.AssignAttribute("cutout_opacity", this.opacity);
                trans.ModifyAttributes(this.MaterialName, attributes);
            }
        }

        /// <summary>
        /// Runs in its own transaction: every old mapper is unlinked, all six are replaced (null is
        /// accepted), and the new set is linked to the current material.
        /// </summary>
        public void SetDecalTextures(TextureLookupMapper decalTextureMapper, TextureLookupMapper decalOpacityMapper,
            TextureLookupMapper decalDiffuseLookup, TextureLookupMapper decalAlphaLookup, TextureLookupMapper decalSpecularLookup, 
            TextureLookupMapper decalBumpLookupMapper)
        {
            using (var t = this.PushTransaction())
            {
                if (DecalTextureLookupMapper != null) this.DecalTextureLookupMapper.Unlink(t);
                if (DecalOpacityLookupMapper != null) this.DecalOpacityLookupMapper.Unlink(t);
                if (DecalDiffuseLookupMapper != null) this.DecalDiffuseLookupMapper.Unlink(t);
                if (DecalAlphaLookupMapper != null) this.DecalAlphaLookupMapper.Unlink(t);
                if (DecalSpecularLookupMapper != null) this.DecalSpecularLookupMapper.Unlink(t);
                if (DecalBumpLookupMapper != null) this.DecalBumpLookupMapper.Unlink(t);

                this.DecalTextureLookupMapper = decalTextureMapper;
                this.DecalOpacityLookupMapper = decalOpacityMapper;
                this.DecalDiffuseLookupMapper = decalDiffuseLookup;
                this.DecalAlphaLookupMapper = decalAlphaLookup;
                this.DecalSpecularLookupMapper = decalSpecularLookup;
                this.DecalBumpLookupMapper = decalBumpLookupMapper;

                AssignTextureLinks(t);
            }
        }

        /// <summary>
        /// Returns true when the material was declared again under a new name, which tells the
        /// caller that the material must be reassigned; otherwise the existing declaration is
        /// modified in place.
        /// </summary>
        public bool RebuildShader(bool assignTextureLinks = true)
        {
            using (var t = this.PushTransaction())
            {
                UserMaterial mat = null;
                if (this.DecalDataModel.Material != null && this.DecalDataModel.EnableDecalAppearance)
                {
                    mat = this.DecalDataModel.Material.Material;
                }

                mat = MaterialConverter.ConvertMultiLayerMaterialToUserMaterial(mat);

                // if still doesn't exist - use default white color material
                if (mat == null)
                {
                    mat = new MatteMaterial() { DiffuseColor = Color3F.White };
                }

                MaterialImplInfo old = CurrentMaterialImpl;
                CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial(null, mat, false, false);

                //  if shader type changed need to delete and re-declare
                bool reassign = false;
                // A different ShaderGraphDecl means a different shader type, which cannot be
                // modified in place. The old name is deleted and a fresh unique name is declared,
                // so MaterialName changes.
                if (CurrentMaterialImpl.shaderGraph != null &&
                    old.shaderGraph.ShaderGraphDecl != CurrentMaterialImpl.shaderGraph.ShaderGraphDecl)
                {
                    t.Delete(this.MaterialName);
                    this.MaterialName = UniqueNamer.MakeUnique(this.DecalDataModel.Name + "_material_material");

                    t.DeclareShaderGraph(this.MaterialName, CurrentMaterialImpl.shaderGraph);

                    reassign = true;
                }
                else
                {
                    t.ModifyShaderGraph(this.MaterialName, CurrentMaterialImpl.shaderGraph);
                }

                // Passing false lets the caller skip relinking, for example when it will call
                // SetDecalTextures next.
                if (assignTextureLinks)
                {
                    AssignTextureLinks(t);
                }

                return reassign;
            }
        }

        /// <summary>
        /// Links each non-null mapper to a parameter of CurrentMaterialImpl. ShowDecalTexture gates
        /// only the main texture mapper. The main texture and diffuse mappers both target the
        /// diffuse parameter, and opacity and alpha both target the transparency parameter, so the
        /// later call in each pair runs after the earlier one.
        /// </summary>
        private void AssignTextureLinks(ITransactionApi trans)
        {
            if (DecalDataModel.ShowDecalTexture)
            {
                if (DecalTextureLookupMapper != null)
                {
                    DecalTextureLookupMapper.ResetLink(
                        MaterialName,
                        CurrentMaterialImpl.diffuseTextureParameter,
                        CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.diffuseTextureParameter),
                        trans);
                }
            }


            if (DecalOpacityLookupMapper != null)
            {
                DecalOpacityLookupMapper.ResetLink(
                    MaterialName,
                    CurrentMaterialImpl.transparencyTextureParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.transparencyTextureParameter),
                    trans);
            }

            if (DecalDiffuseLookupMapper != null)
            {
                DecalDiffuseLookupMapper.ResetLink(
                    MaterialName,
                    CurrentMaterialImpl.diffuseTextureParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.diffuseTextureParameter),
                    trans);
            }

            if (DecalAlphaLookupMapper != null)
            {
                DecalAlphaLookupMapper.ResetLink(
                    MaterialName,
                    CurrentMaterialImpl.transparencyTextureParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.transparencyTextureParameter),
                    trans);
            }

            if (DecalSpecularLookupMapper != null)
            {
                DecalSpecularLookupMapper.ResetLink(
                    MaterialName,
                    CurrentMaterialImpl.specularTextureParameter,
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.specularTextureParameter),
                    trans);
            }

            if (DecalBumpLookupMapper != null)
            {
                DecalBumpLookupMapper.ResetLink(
                    MaterialName,
                    CurrentMaterialImpl.transparencyTextureParameter, 
                    CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(CurrentMaterialImpl.transparencyTextureParameter),
                    trans);
            }
        }

        /// <summary>
        /// The mappers are destroyed and then cleared, so a second call skips them through the null
        /// checks; the declared material is deleted last.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            DecalTextureLookupMapper?.Destroy(trans);
            DecalOpacityLookupMapper?.Destroy(trans);
            DecalDiffuseLookupMapper?.Destroy(trans);
            DecalAlphaLookupMapper?.Destroy(trans);
            DecalSpecularLookupMapper?.Destroy(trans);
            DecalBumpLookupMapper?.Destroy(trans);
            DecalTextureLookupMapper = null;
            DecalOpacityLookupMapper = null;
            DecalDiffuseLookupMapper = null;
            DecalAlphaLookupMapper = null;
            DecalSpecularLookupMapper = null;
            DecalBumpLookupMapper = null;

            // Delete this object
            trans.Delete(this.MaterialName);
        }
    }
}
