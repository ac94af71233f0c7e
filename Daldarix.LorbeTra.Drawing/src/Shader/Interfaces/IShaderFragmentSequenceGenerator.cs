/*
 * Builds a fragment sequence in one of three ways: from a shader description, from a texture image
 * conversion, or as a default that takes no input at all.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using Daldarix.Common.Interfaces.Image.TextureImageConversion;
    using Daldarix.LorbeTra.Drawing.Shader.Base;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IShaderFragmentSequenceGenerator {
        FragmentSequence GenerateFragmentSequence(ShaderDescription description);

        FragmentSequence GenerateFragmentSequence(TextureMappingImageConversion conversion);

        FragmentSequence GenerateDefaultFragmentSequence();
    }
}
