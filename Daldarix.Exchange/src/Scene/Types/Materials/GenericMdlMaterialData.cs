namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A material defined in an MDL file. Only the reference travels with it: the base name
    /// (MdlFileName) and the path of the file (MdlFilePath).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class GenericMdlMaterialData : MaterialData
    {
        public string MdlFileName { get; set; }
        public string MdlFilePath { get; set; }

        /// <summary>
        /// An MDL material has no colour of its own here. A new opaque white wrapper is returned
        /// on every call, so tinting with it leaves textures unchanged and changing it has no
        /// effect on this material.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                return new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            }
        }

        /// <summary>
        /// Copies the name, both file references and the eight texture slots an exporter fills
        /// for non-DsPBR materials.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new GenericMdlMaterialData
            {
                Name = this.Name,
                MdlFileName = this.MdlFileName,
                MdlFilePath = this.MdlFilePath,
                DiffuseTextureData = this.DiffuseTextureData?.Clone(),
                SpecularTextureData = this.SpecularTextureData?.Clone(),
                BumpTextureData = this.BumpTextureData?.Clone(),
                TransparencyTextureData = this.TransparencyTextureData?.Clone(),
                AnisotropicTextureData = this.AnisotropicTextureData?.Clone(),
                MetallicTextureData = this.MetallicTextureData?.Clone(),
                RoughnessTextureData = this.RoughnessTextureData?.Clone(),
                EmissionTextureData = this.EmissionTextureData?.Clone()
            };
        }
    }
}
