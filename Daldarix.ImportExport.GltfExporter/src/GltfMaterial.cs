/*
 * Collects the glTF material values for one source material and fills them by trying a fixed chain
 * of converters. DoConversion passes the scene and this object to each converter's Convert in turn
 * and stops at the first that returns true. If none returns true, it falls back to an opaque
 * magenta base color with full roughness. DoConversionVertexColors runs a shorter chain for a mesh
 * and its object-to-world matrix and reports whether any converter accepted it. Texture IDs start
 * at -1, and extensions for individual textures are looked up by texture ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Daldarix.Common.Base;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using System.Drawing.Imaging;

namespace Daldarix.ImportExport.GltfExporter {
    public class GltfMaterial {
        public int mID { get; set; }
        public String mName { get; set; }

        public int mBaseColorTextureID = -1;
        public int mMetallicRoughnessTextureID = -1;
        public int mNormalTextureID { get; set; }
        public int mEmissionTextureID { get; set; }
        public int mAOTextureID { get; set; }

        public Daldarix.Exchange.Scene.Types.MaterialData mSource { get; set; }

        /// <summary>
        /// The constructor replaces this value with opaque black (0, 0, 0, 1).
        /// </summary>
        public Float4 mBaseColor = new Float4();
        public float mMetallicFactor = 0.0f;
        public float mRoughnessFactor = 1.0f;
        public Float3 mEmission { get; set; }

        public enum EAlphaMode { Opaque, Mask, Blend };
        public EAlphaMode mAlphaMode { get; set; }
        public float mAlphaCutoff { get; set; }
        public Boolean mDoubleSided { get; set; }
        public float mNormalMapScale { get; set; }

        public List<GltfExtension> mExtensions { get; set; }
        public Dictionary<int, GltfExtension> mTextureExtensions { get; set; }
        /// <summary>
        /// Stays null unless a caller assigns a separate clearcoat material.
        /// </summary>
        public GltfMaterial mClearcoatMaterial = null;

        public GltfMaterial() {
            mID = -1;
            mNormalTextureID = -1;
            mEmissionTextureID = -1;
            mAOTextureID = -1;
            mEmission = Float3.Origin;
            mAlphaMode = EAlphaMode.Opaque;
            mAlphaCutoff = 0.5f;
            mDoubleSided = false;
            mNormalMapScale = 1.0f;
            mExtensions = new List<GltfExtension>();
            mTextureExtensions = new Dictionary<int, GltfExtension>();

            mBaseColorTextureID = -1;
            mMetallicRoughnessTextureID = -1;
            mNormalTextureID = -1;
            mBaseColor = new Float4(0.0f, 0.0f, 0.0f, 1.0f);
            mMetallicFactor = 0.0f;
            mRoughnessFactor = 1.0f;
        }

        /// <summary>
        /// Looks only at the base color alpha, compared to 1 through GltfUtility.IsSameValue. The
        /// default alpha of 1 gives false and an alpha of 0.8 gives true. Alpha mode, cutoff and
        /// textures play no part.
        /// </summary>
        public Boolean HasTransparency() {
            return GltfUtility.IsSameValue(mBaseColor.W, 1.0f) == false;
        }

        /// <summary>
        /// Returns null when no extension is stored for texId, for example for the default ID of -1
        /// unless an entry was added under it.
        /// </summary>
        public GltfExtension GetTextureExtension(int texId) {
            GltfExtension extension = null;

            if (mTextureExtensions.ContainsKey(texId)) {
                extension = mTextureExtensions[texId];
            }

            return extension;
        }

        /// <summary>
        /// The order of the calls decides the result, because the first converter that returns true
        /// claims the material and no later converter sees it.
        /// </summary>
        public void DoConversion(GltfScene scene) {
            if (ConverterMaterialDSPBR.Convert(scene, this))
                return;

            if (ConverterMaterialPaint.Convert(scene, this))
                return;

            if (ConverterMaterialPastic.Convert(scene, this))
                return;

            if (ConverterMaterialMetallicPaint.Convert(scene, this))
                return;

            if (ConverterMaterialMetal.Convert(scene, this))
                return;

            if (ConverterMaterialGlass.Convert(scene, this))
                return;

            if (ConverterMaterialEmissive.Convert(scene, this))
                return;

            // Important: This needs to be after ConverterMaterialGlass because ConverterMaterialGlass should 
            //            convert a surface with thin-film refraction to a glass material and assigns extensions
            //            with similar (but better) effects as we get from thin-film refraction.
            if (ConverterMaterialGeneric.Convert(scene, this))
                return;

            if (ConverterMaterialAnisotropic.Convert(scene, this))
                return;

            if (ConverterMaterialThinFilm.Convert(scene, this))
                return;

            if (ConverterMaterialSubSurface.Convert(scene, this))
                return;

            if (ConverterMaterialPhong.Convert(scene, this))
                return;

            if (ConverterMaterialMatte.Convert(scene, this))
                return;

            if (ConverterMaterialFlat.Convert(scene, this))
                return;

            if (ConverterMaterialPBR.Convert(scene, this))
                return;

            // Material conversion failed...we should never get here, but just in case.
            this.mBaseColor = new Float4(1.0f, 0.0f, 1.0f, 1.0f); // bright magenta
            // Only base color and roughness are reset here. Every other field keeps its current
            // value.
            this.mRoughnessFactor = 1.0f;
        }

        /// <summary>
        /// Returns true as soon as one converter accepts the mesh data, and false if none does. The
        /// order differs from DoConversion: ThinFilm is tried first and Glass before Generic. Only
        /// the Glass converter also receives the scene.
        /// </summary>
        public Boolean DoConversionVertexColors(GltfScene scene, MeshData data, Matrix34 objectToWorld) {
            if (ConverterMaterialThinFilm.ConvertVertexColors(data, this, objectToWorld))
                return true;

            if (ConverterMaterialGlass.ConvertVertexColors(scene, data, this, objectToWorld))
                return true;

            if (ConverterMaterialFlat.ConvertVertexColors(data, this, objectToWorld))
                return true;

            if (ConverterMaterialEmissive.ConvertVertexColors(data, this, objectToWorld))
                return true;

            if (ConverterMaterialGeneric.ConvertVertexColors(data, this, objectToWorld))
                return true;

            if (ConverterMaterialPBR.ConvertVertexColors(data, this, objectToWorld))
                return true;

            return false;
        }
    }
}
