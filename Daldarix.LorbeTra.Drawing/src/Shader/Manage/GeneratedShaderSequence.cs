/*
 * Keeps an ordered list of generated shaders for one sequence, plus a multi-pass blend mode that
 * starts at None. Shaders are kept in the order they are added. ShaderSequence returns the same
 * list object, so any change a caller makes to it also changes this sequence.
 */
using System;
using System.Collections.Generic;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage;

public class GeneratedShaderSequence : IGeneratedShaderSequence
{
    private readonly List<IGeneratedShader> mappings = new List<IGeneratedShader>();
    private MultiPassBlendType multipassblend = MultiPassBlendType.None;

    public List<IGeneratedShader> ShaderSequence => mappings;
    public int ShaderCount
    {
        get
        {
            if (mappings != null)
            {
                return mappings.Count;
            }
            return 0;
        }
    }

    public MultiPassBlendType MultiPassBlend
    {
        set => multipassblend = value;
        get => multipassblend;
    }

    public void AddGeneratedShader(IGeneratedShader gs)
    {
        mappings.Add(gs);
    }

    public override String ToString()
    {
        var value = "ShaderSequence: ";
        foreach (IGeneratedShader s in mappings)
        {
            value += s + ", ";
        }
        // This cuts off the last two characters. With shaders A and B, "ShaderSequence: A, B, "
        // becomes "ShaderSequence: A, B". With no shaders, it cuts the colon and space, giving
        // "ShaderSequence".
        return value.Substring(0, value.Length - 2);
    }
}
