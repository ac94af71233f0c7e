/*
 * Holds a list of generated shaders, their count, a settable multi-pass blend type, and a method
 * that adds one more shader.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using Daldarix.LorbeTra.Drawing.Shader.Base;
    using System.Collections.Generic;

    public interface IGeneratedShaderSequence {
        List<IGeneratedShader> ShaderSequence { get; }

        int ShaderCount { get; }

        MultiPassBlendType MultiPassBlend { get; set; }

        void AddGeneratedShader(IGeneratedShader gs);
    }
}
