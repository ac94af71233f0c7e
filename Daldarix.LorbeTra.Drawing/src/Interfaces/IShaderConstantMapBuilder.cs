/*
 * Builds constant maps in one parameterless call, so all of its input comes from the implementing
 * object's own state.
 */
using Daldarix.LorbeTra.Drawing.Shader.Base;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude=true)]
    public interface IShaderConstantMapBuilder
    {
        void BuildConstantMaps();
    }
}
