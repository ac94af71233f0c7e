/*
 * Holds a material entry for the project inventory: the UserMaterial itself, GUID links to seven
 * texture map nodes, separate texture operations for each map, and GUID lists linking animation
 * and generic texture nodes. GetAllReferencedNodes gathers every linked GUID, and
 * ChangeGuidReference rewrites them when a referenced node gets a new GUID. Both methods walk the
 * same fields, plus the layer sequence when the material is multi-layer, so a new GUID field must
 * be added to both.
 */
namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Base.Collections;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Graphics.Material;
    using Daldarix.Common.Project.Base;

    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class InventoryMaterialNode : InventoryNode
    {
        #region Fields and Properties

        /// <summary>
        /// XmlSerializer picks the element name from the runtime type of Material, so a
        /// ColorMaterial is written and read back as Material_ColorMaterial.
        /// </summary>
        [XmlElement(typeof(UserMaterial), ElementName = "Material_" + nameof(UserMaterial))]
        [XmlElement(typeof(ColorMaterial), ElementName = "Material_" + nameof(ColorMaterial))]
        [XmlElement(typeof(GenericMaterial), ElementName = "Material_" + nameof(GenericMaterial))]
        [Animatable(AnimateAllAnimatableSubProperties = true)]
        public UserMaterial Material { get; set; }
        /// <summary>
        /// Map GUIDs stay Guid.Empty until set, and GetAllReferencedNodes reports them unfiltered,
        /// so its callers can receive Guid.Empty entries.
        /// </summary>
        public Guid DiffuseMapGuid { get; set; }
        public Guid SpecularMapGuid { get; set; }
        public Guid MetallicMapGuid { get; set; }
        public Guid RoughnessMapGuid { get; set; }
        public Guid TransparencyMapGuid { get; set; }
        public Guid BumpMapGuid { get; set; }
        public Guid AnisotropicMapGuid { get; set; }
        /// <summary>
        /// Each map has its own operations object, created in the constructor so every one is
        /// non-null on a fresh node.
        /// </summary>
        public TextureOperations BumpTextureOperations { get; set; }
        public TextureOperations TransparencyTextureOperations { get; set; }
        public TextureOperations SpecularTextureOperations { get; set; }
        public TextureOperations MetallicTextureOperations { get; set; }
        public TextureOperations RoughnessTextureOperations { get; set; }
        public TextureOperations DiffuseTextureOperations { get; set; }
        public TextureOperations AnisotropicTextureOperations { get; set; }
        public List<TextureOperations> TextureOperationsList { get; set; }

        /// <summary>
        /// List used for hyperlinking to an animation node
        /// </summary>
        public GuidList AnimationNodeGuidList { get; set; }
        //Generic textures wont be linked with the material , but for simple linking to some generic texture and the ability to swap the generic texture. 
        /// <summary>
        /// List used for hyperlinking to an generic texture node
        /// </summary>
        public GuidList GenericTexturesGuidList { get; set; }
        #endregion
        /// <summary>
        /// Mdl information for material. 
        /// </summary>
        public MdlFileHandle MdlHandle { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public InventoryMaterialNode()
        {
            DiffuseTextureOperations = new TextureOperations();
            SpecularTextureOperations = new TextureOperations();
            MetallicTextureOperations = new TextureOperations();
            RoughnessTextureOperations = new TextureOperations();
            TransparencyTextureOperations = new TextureOperations();
            BumpTextureOperations = new TextureOperations();
            AnisotropicTextureOperations = new TextureOperations();
            TextureOperationsList = new List<TextureOperations>();
            // These lists must exist because GetAllReferencedNodes and ChangeGuidReference
            // enumerate them without null checks.
            AnimationNodeGuidList = new GuidList();
            GenericTexturesGuidList = new GuidList();
            GenericTexturesGuidList = new GuidList();
        }

        /// <summary>
        /// Function to set material
        /// </summary>
        /// <param name="newmat"></param>
        public void SetMaterial(UserMaterial newmat)
        {
            // Assigns without any check, so null is accepted; the map GUIDs and texture operations
            // stay as they were.
            Material = newmat;
        }

        /// <summary>
        /// Builds a fresh list in a fixed order: the seven map GUIDs, then each layer GUID of a
        /// MultiLayerUserMaterial, then animation links, then generic texture links. Nothing is
        /// filtered or de-duplicated; e.g. a node with only a diffuse map and one animation link
        /// returns eight entries, six of them Guid.Empty.
        /// </summary>
        public override IList<Guid> GetAllReferencedNodes()
        {
            List<Guid> returnList = new List<Guid>();
            returnList.Add(DiffuseMapGuid);
            returnList.Add(SpecularMapGuid);
            returnList.Add(MetallicMapGuid);
            returnList.Add(RoughnessMapGuid);
            returnList.Add(TransparencyMapGuid);
            returnList.Add(BumpMapGuid);
            returnList.Add(AnisotropicMapGuid);
            // Layer GUIDs are reported only when the material's runtime type is
            // MultiLayerUserMaterial; other materials add nothing here.
            if (Material is MultiLayerUserMaterial multi)
            {
                foreach (Guid guid in multi.MaterialSequence) returnList.Add(guid);
            }
            returnList.AddRange(AnimationNodeGuidList);
            returnList.AddRange(GenericTexturesGuidList);
            return returnList;
        }

        /// <summary>
        /// Rewrites oldGuid to newGuid in the same fields GetAllReferencedNodes reports. Every
        /// matching map slot and every matching layer is replaced, but in each GUID list only the
        /// first match is; e.g. an animation list {A, A} with oldGuid A becomes {new, A}. If
        /// oldGuid is Guid.Empty, every unset map slot takes newGuid.
        /// </summary>
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            if (DiffuseMapGuid == oldGuid) DiffuseMapGuid = newGuid;
            if (SpecularMapGuid == oldGuid) SpecularMapGuid = newGuid;
            if (MetallicMapGuid == oldGuid) MetallicMapGuid = newGuid;
            if (RoughnessMapGuid == oldGuid) RoughnessMapGuid = newGuid;
            if (TransparencyMapGuid == oldGuid) TransparencyMapGuid = newGuid;
            if (BumpMapGuid == oldGuid) BumpMapGuid = newGuid;
            if (AnisotropicMapGuid == oldGuid) AnisotropicMapGuid = newGuid;

            if (Material is MultiLayerUserMaterial multi)
            {
                // Layers are changed in place inside the material's MaterialSequence, so the
                // material object itself is modified.
                for (int ii = 0; ii < multi.MaterialSequence.Count; ii++)
                {
                    if (multi.MaterialSequence[ii] == oldGuid)
                        multi.MaterialSequence[ii] = newGuid;
                }
            }

            for (int ii = 0; ii < AnimationNodeGuidList.Count; ii++)
            {
                if (AnimationNodeGuidList[ii] == oldGuid)
                {
                    AnimationNodeGuidList[ii] = newGuid;
                    // Breaks rather than returns, so the generic texture list below is still
                    // searched.
                    break;
                }
            }

            for (int ii = 0; ii < GenericTexturesGuidList.Count; ii++)
            {
                if (GenericTexturesGuidList[ii] == oldGuid)
                {
                    GenericTexturesGuidList[ii] = newGuid;
                    // Ends the method after the first match; since nothing follows this loop, it
                    // acts like the break above.
                    return;
                }
            }
        }

        /// <summary>
        /// Set to true to allow for material modifications in batch render jobs
        /// </summary>
        public bool CanBeLiveUpdated { get; set; }
        public bool LinkTiling { get; set; }
        /// <summary>
        /// Use material with alpha channel in diffuse map to render transparent objects.
        /// </summary>
        public bool LinkAlphaToDiffuse { get; set; }
        /// <summary>
        /// Convert BumpMap to Displacement
        /// </summary>
        public bool BumpAsDisplacement { get; set; }
    }
}
