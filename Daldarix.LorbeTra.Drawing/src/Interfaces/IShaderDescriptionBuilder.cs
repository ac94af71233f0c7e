/*
 * Turns a material description, a drawable and the drawing pass into a ShaderDescription,
 * reporting progress through an IProgressState.
 */
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude=true)]
    public interface IShaderDescriptionBuilder
    {
        ShaderDescription BuildShaderDescription(MaterialDescription description, IDrawable drawable, IDrawingPass drawingPass, IProgressState progressState);
    }
}
