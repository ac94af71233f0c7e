// Stand-in for the ProRender framework's uber-material record (LANLETRA.ProRender.Framework.Data.MaterialData, MaterialFileType).
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Framework.Data
{
    public enum MaterialFileType
    {
        None,
        Axf
    }

    public class MaterialData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string XmlTemplatePath { get; set; }
        public string FilePath { get; set; }
        public MaterialFileType FileType { get; set; }
        public float UvDensity { get; set; }

        public float Transparency { get; set; }
        public bool TransparencyIsInverted { get; set; }
        public ImageData TransparencyImage { get; set; }

        /// <summary>
        /// A transparency value or a cutout image.
        /// </summary>
        public bool HasTransparency => Transparency > 0f || TransparencyImage != null;

        /// <summary>
        /// Full transparency with no cutout image to take it back anywhere.
        /// </summary>
        public bool IsCompletelyTransparent => Transparency >= 1f && TransparencyImage == null;

        public float DiffuseWeight { get; set; }
        public Color DiffuseColor { get; set; }
        public ImageData DiffuseColorImage { get; set; }
        public float DiffuseRoughness { get; set; }

        public ImageData BumpImage { get; set; }
        public bool BumpIsNormal { get; set; }
        public bool BumpIsDisplacement { get; set; }
        public float BumpStrength { get; set; }

        public float ReflectionWeight { get; set; }
        public Color ReflectionColor { get; set; }
        public ImageData ReflectionColorImage { get; set; }
        public bool ReflectionColorIsDiffuse { get; set; }
        public float ReflectionIor { get; set; }
        public float ReflectionRoughness { get; set; }
        public ImageData ReflectionRoughnessImage { get; set; }
        public float ReflectionAnisotropy { get; set; }
        public float ReflectionAnisotropyRotation { get; set; }
        public ImageData ReflectionAnisotropyRotationImage { get; set; }
        public bool ReflectionIsMetallic { get; set; }
        public float ReflectionMetalness { get; set; }
        public ImageData ReflectionMetalnessImage { get; set; }

        public float RefractionWeight { get; set; }
        public Color RefractionColor { get; set; }
        public float RefractionIor { get; set; }
        public float RefractionRoughness { get; set; }
        public Color RefractionAbsoprtionColor { get; set; }
        public float RefractionAbsoprtionDistance { get; set; }
        public bool RefractionIsThinSurface { get; set; }
        public bool RefractionCaustics { get; set; }

        public float EmissionWeight { get; set; }
        public Color EmissionColor { get; set; }
        public float EmissionIntensity { get; set; }
        public bool EmissionColorIsDiffuse { get; set; }
        public bool EmissionIsDoubleSided { get; set; }

        public float SssWeight { get; set; }
        public bool SssIsMultiscatter { get; set; }
        public float SssScatterDirection { get; set; }
        public Color SssScatterColor { get; set; }
        public float SssScatterDistance { get; set; }

        public float BackScatterWeight { get; set; }
        public Color BackScatterColor { get; set; }

        public float CoatingWeight { get; set; }
        public Color CoatingColor { get; set; }
        public Color CoatingTint { get; set; }
        public float CoatingRoughness { get; set; }
        public float CoatingIor { get; set; }

        public bool IsMetallicPaint { get; set; }
        public bool EnableFlakes { get; set; }
        public float MetallicFlakeSize { get; set; }
        public float MetallicFlakeAngle { get; set; }
        public float FlakesIntensity { get; set; }
        public Color EdgeColor { get; set; }
        public float EdgeBias { get; set; }

        public bool IsThinFilm { get; set; }
        public float ThinFilmIor { get; set; }
        public float ThinFilmThickness { get; set; }
        public float ThinFilmThicknessVariation { get; set; }

        public float ScaleU { get; set; }
        public float ScaleV { get; set; }
        public bool UseSampleSize { get; set; }
        public float SizeU { get; set; }
        public float SizeV { get; set; }
    }

    public class ImageData
    {
        public string Id { get; set; }
        public byte[] ImageLdr { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
        public bool Invert { get; set; }
        public bool InvertGamma { get; set; } = true;
        public bool InvertColor { get; set; }
        public bool EnableSubtraction { get; set; }
        public bool EnableModulation { get; set; }
        public float Multiplier { get; set; } = 1f;
        public Vector2 UvScale { get; set; }
        public Vector2 UvOffset { get; set; }
        public float UvRotation { get; set; }
        public Matrix UvMatrix { get; set; }
    }
}
