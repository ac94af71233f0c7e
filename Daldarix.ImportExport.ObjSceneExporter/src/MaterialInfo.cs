/*
 * Holds the values the OBJ exporter gathers for one material before writing its MTL block. Color
 * channels carry a Float4 and scalar channels a float, each with an optional texture. Defaults act
 * as "not set" markers: a NaN exponent writes no Ns line, and Alpha below 1 adds a d line.
 */
using Daldarix.Exchange.Common.Types;
using System;

namespace Daldarix.ImportExport.ObjSceneExporter
{
    class MaterialInfo
    {
        public string Name;

        public SubMaterialColorInfo AmbientInfo;
        public SubMaterialColorInfo DiffuseInfo;
        public SubMaterialColorInfo SpecularInfo;
        public SubMaterialColorInfo BumpInfo;

        public SubMaterialInfo<float> TransparencyInfo;
        public SubMaterialInfo<float> MetallicInfo;
        public SubMaterialInfo<float> RoughnessInfo;

        public float SpecularExponent = float.NaN;
        public int IlluminationType = 2;
        public float Alpha = 1.0f;
        public float BumpStrength = 1.0f;
    }

    abstract class ASubMaterialInfo
    {
        public String TexturePath;
        public Boolean IsBumpMap;
        public Boolean TextureRepeat = true;
    }

    class SubMaterialInfo<TValue> : ASubMaterialInfo
    {
        public TValue Value;

        public SubMaterialInfo(TValue value)
        {
            Value = value;
        }

        public SubMaterialInfo()
        {
        }
    }

    class SubMaterialColorInfo : SubMaterialInfo<Float4>
    {
        public SubMaterialColorInfo(Float4 value) : base(value)
        {
        }

        /// <summary>
        /// A mid-grey, opaque default color; the converter then replaces the diffuse value with the
        /// material's own color.
        /// </summary>
        public SubMaterialColorInfo() : base(new Float4(0.5f, 0.5f, 0.5f, 1.0f))
        {
        }
    }

}
