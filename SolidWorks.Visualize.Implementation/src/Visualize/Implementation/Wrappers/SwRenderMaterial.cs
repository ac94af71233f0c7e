/*
 * Reads one host appearance once, in the constructor, into get-only properties that never call
 * back to the host. A given appearance setting overrides the material's primary colour,
 * reflectivity and emission and supplies the specular colour and spread; without one, specular
 * falls back to white and spread to zero. The material ID, vectors and surface finish pass through
 * BuilderHelpers, and the DSPBR wrapper is built only when the material reports such properties.
 */
using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.SolidWorksUtils;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;

namespace SolidWorks.Visualize.Implementation.Wrappers
{
    /// <summary>
    /// The values of one host appearance, read once: the render material's own values, with the
    /// colour, specular, reflection and emission of its display-state setting where one is given.
    /// </summary>
    public class SwRenderMaterial
    {
        /// <summary>
        /// renderMaterial is read at once and must not be null; appearanceSetting may be null, and
        /// then every value comes from the material except the fixed specular defaults.
        /// </summary>
        public SwRenderMaterial(IRenderMaterial renderMaterial, IAppearanceSetting appearanceSetting)
        {
            // The getter goes in as a method group, so ConvertMaterialId makes the call; its
            // result is cast to uint.
            MaterialId = (uint)BuilderHelpers.ConvertMaterialId(renderMaterial.GetMaterialIds);
            FileName = renderMaterial.FileName;
            TextureFilename = renderMaterial.TextureFilename;
            BumpTextureFilename = renderMaterial.BumpTextureFilename;
            // Only the colour texture path counts: a bump texture alone gives false, and the path
            // is not checked against a file.
            UsesTextures = !String.IsNullOrEmpty(TextureFilename);
            MappingType = renderMaterial.MappingType;

            // A null setting makes the null-conditional yield null, so the material's own value is
            // used; reflectivity and emission below follow the same rule.
            PrimaryColor = appearanceSetting?.Color ?? renderMaterial.PrimaryColor;
            SecondaryColor = renderMaterial.SecondaryColor;
            SpecularColor = appearanceSetting?.SpecularColor ?? 0xFFFFFF;
            // Spread is one minus shininess: 0.8 gives about 0.2 and full shininess 1 gives 0;
            // with no setting it is 0.
            SpecularSpread = appearanceSetting != null ? 1.0 - appearanceSetting.Shininess : 0.0;
            // Any positive spread means blur; zero, or a negative spread from shininess above 1,
            // means sharp.
            BlurryReflection = SpecularSpread > 0.0;
            Reflectivity = appearanceSetting?.Reflection ?? renderMaterial.Reflectivity;
            IndexOfRefraction = renderMaterial.IndexOfRefraction;
            Emission = appearanceSetting?.Luminous ?? renderMaterial.Emission;

            Width = (float)renderMaterial.Width;
            Height = (float)renderMaterial.Height;
            XPosition = (float)renderMaterial.XPosition;
            YPosition = (float)renderMaterial.YPosition;
            RotationAngle = renderMaterial.RotationAngle;
            Direction1RotationAngle = (float)renderMaterial.Direction1RotationAngle;
            Direction2RotationAngle = (float)renderMaterial.Direction2RotationAngle;
            WidthMirror = renderMaterial.WidthMirror;
            HeightMirror = renderMaterial.HeightMirror;
            FaceWidth = (float)renderMaterial.FaceWidth;
            // ConvertDoubles calls the out-parameter getter passed as a method group and builds
            // the Float3 from its three doubles.
            Center = BuilderHelpers.ConvertDoubles(renderMaterial.GetCenterPoint2);
            UDirection = BuilderHelpers.ConvertDoubles(renderMaterial.GetUDirection2);
            VDirection = BuilderHelpers.ConvertDoubles(renderMaterial.GetVDirection2);

            SurfaceFinishShaderType = BuilderHelpers.ConvertSurfaceFinish(renderMaterial.SurfaceFinishShaderType);
            BumpStrength = (float)renderMaterial.BumpStrength;
            KnurlHeightCap = renderMaterial.KnurlHeightCap;
            DimpleSize = renderMaterial.DimpleSize;
            OffsetLatitude = (float)renderMaterial.OffsetLatitude;
            OffsetLongitude = (float)renderMaterial.OffsetLongitude;
            AboutAxis = (float)renderMaterial.AboutAxis;
            AlongAxis = (float)renderMaterial.AlongAxis;

            HasDSPBRProperties = renderMaterial.HasDSPBRProperties;
            // DSPBR stays null unless the flag is set, so callers test HasDSPBRProperties first;
            // the explicit cast throws InvalidCastException if the returned object is not a
            // DSPBRMaterial.
            if (HasDSPBRProperties)
            {
                DSPBR = new SwDspbrMaterial((DSPBRMaterial)renderMaterial.GetDSPBRMaterial());
            }
        }

        public uint MaterialId { get; }
        public string FileName { get; }
        public string TextureFilename { get; }
        public string BumpTextureFilename { get; }
        public bool UsesTextures { get; }
        public int MappingType { get; }

        /// <summary>
        /// Colours as 0x00BBGGRR.
        /// </summary>
        public int PrimaryColor { get; }
        public int SecondaryColor { get; }
        public int SpecularColor { get; }
        public double SpecularSpread { get; }
        public bool BlurryReflection { get; }
        public double Reflectivity { get; }
        public double IndexOfRefraction { get; }
        public double Emission { get; }

        public float Width { get; }
        public float Height { get; }
        public float XPosition { get; }
        public float YPosition { get; }

        /// <summary>
        /// Angles in radians.
        /// </summary>
        public double RotationAngle { get; }
        public float Direction1RotationAngle { get; }
        public float Direction2RotationAngle { get; }
        public bool WidthMirror { get; }
        public bool HeightMirror { get; }
        public float FaceWidth { get; }
        public Float3 Center { get; }
        public Float3 UDirection { get; }
        public Float3 VDirection { get; }

        public SurfaceFinishShaderType SurfaceFinishShaderType { get; }
        public float BumpStrength { get; }
        public double KnurlHeightCap { get; }
        public double DimpleSize { get; }
        public float OffsetLatitude { get; }
        public float OffsetLongitude { get; }
        public float AboutAxis { get; }
        public float AlongAxis { get; }

        public bool HasDSPBRProperties { get; }
        public SwDspbrMaterial DSPBR { get; }
    }
}
