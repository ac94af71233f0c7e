/*
 * Attribute set for a shader graph: it stores the graph declaration and the location of its
 * source, and reads attributes back as RGB colours.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class ShaderGraph : AttributeSet
    {
        public string ShaderGraphDecl { get; set; }
        public string DeclSourceFile { get; set; }

        public void SetSourceFile(string exePath, string file)
        {
            if (file.EndsWith(".mdl"))
            {
                DeclSourceFile = "${shader}/" + file;
            }
            else
            {
                DeclSourceFile = "file:///" + global::System.IO.Path.Combine(exePath, "msl_shaders", file);
            }
        }

        public Color3F GetAttributeAsColor(string param)
        {
            AttributeEntry attr;
            if (!string.IsNullOrEmpty(param) && this.Attributes.TryGetValue(param, out attr))
            {
                // A float gives a grey, so 0.5 becomes (0.5, 0.5, 0.5). A boxed double, any other
                // type, or a missing or empty name falls through to black.
                if (attr.Value is float)
                {
                    return new Color3F((float)attr.Value, (float)attr.Value, (float)attr.Value);
                }

                if (attr.Value is Color3)
                {
                    return ((Color3)attr.Value).ToColor3F();
                }

                if (attr.Value is Color3F)
                {
                    return (Color3F)attr.Value;
                }

                if (attr.Value is Color4)
                {
                    return ((Color4)attr.Value).ToColor3F();
                }

                if (attr.Value is Color4F)
                {
                    return ((Color4F)attr.Value).ToColor3F();
                }
            }

            return Color3F.Black;
        }
    }
}
