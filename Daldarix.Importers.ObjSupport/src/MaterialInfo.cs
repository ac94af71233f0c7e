/*
 * A mutable record of one material's parsed properties: colors, scalar shading parameters,
 * per-channel texture references and an illumination mode number.
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Importers.ObjSupport
{
    internal class MaterialInfo
    {
        public string name;

        public Float3 ambient;
        public Float3 diffuse;
        public Float3 specular;

        /// <summary>
        /// Specular exponent, alpha and bump strength default to 1, while every other scalar starts
        /// at 0 until the material data sets it.
        /// </summary>
        public float specularExponent = 1;

        public float alpha = 1;

        public float metallic;
        public float roughness;

        public float clearcoatamount;
        public float clearcoatroughness;

        public float emissiveamount;

        public float anisotropy;
        public float anisotropicrotation;

        public float bumpStrength = 1;

        /// <summary>
        /// A texture slot stays null when its channel has no map assigned.
        /// </summary>
        public MaterialTextureInfo ambientInfo;
        public MaterialTextureInfo diffuseInfo;
        public MaterialTextureInfo specularInfo;
        public MaterialTextureInfo bumpInfo;
        public MaterialTextureInfo metallicInfo;
        public MaterialTextureInfo roughnessInfo;
        public MaterialTextureInfo emissiveInfo;
        public MaterialTextureInfo alphaInfo;

        public int illuminationMode;
    }
}
