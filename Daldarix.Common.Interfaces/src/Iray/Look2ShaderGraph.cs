/*
 * Holds the parameters of a Look2-style material and turns them into a ShaderGraph declared as
 * Daldarix_material_look2, with one named attribute per value. The three Fresnel properties are
 * Float3 triples that BuildShaderGraph splits into separate f0, f90 and exponent floats for the
 * diffuse, specular and clearcoat lobes. The constructor sets every property, so a new instance
 * builds a complete graph without further setup.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// This is the equivalent of the old BSLook2Shader library, which has been deprecated.  This should build
    /// exactly the same shader graph, though, so it will render compatibly with Stellar.
    /// </summary>
    public class Look2ShaderGraph
    {
        public Color3F DiffuseColor { get; set; }
        public Color3F SpecularColor { get; set; }
        public Color3F ClearcoatColor { get; set; }
        /// <summary>
        /// The components x, y and z become the f0, f90 and exponent attributes, in that order.
        /// </summary>
        public Float3 DiffuseFresnel { get; set; }
        public Float3 SpecularFresnel { get; set; }
        public Float3 ClearcoatFresnel { get; set; }
        public float SpecularExponent { get; set; }
        public float Anisotropy { get; set; }
        public float AnisotropyRotation { get; set; }

        public Look2ShaderGraph()
        {
            DiffuseColor = new Color3F( 0.8f, 0.1f, 0.1f );
            SpecularColor = new Color3F( 1.0f, 1.0f, 1.0f );            
            ClearcoatColor = new Color3F( 1.0f, 1.0f, 1.0f );            
            DiffuseFresnel = new Float3( 1.0f, 1.0f, 1.0f );
            // Traced through BuildShaderGraph, these defaults give specular_f0 0.1, specular_f90
            // 1.0 and specular_fexp 5.0.
            SpecularFresnel = new Float3( 0.1f, 1.0f, 5.0f );            
            ClearcoatFresnel = new Float3( 0.01f, 1.0f, 5.0f );            
            // The int literal 20 converts implicitly to 20.0f.
            SpecularExponent = 20;
            Anisotropy = 1.0f;
            AnisotropyRotation = 0.0f;
        }

        /// <summary>
        /// Builds the shader graph that looks like the Look2 options.
        /// </summary>
        public ShaderGraph BuildShaderGraph()
        {
            // Each call creates a new graph from the property values at the time of the call.
            ShaderGraph sg = new ShaderGraph();
            sg.ShaderGraphDecl = "Daldarix_material_look2";
            sg.AssignAttribute<Color3F>( "diffuse", this.DiffuseColor );
            sg.AssignAttribute< Color3F >( "refl_color", this.SpecularColor );
            sg.AssignAttribute< Color3F >( "clearcoat_color", this.ClearcoatColor );
            // The Fresnel triples are split from here on. For example, the default
            // ClearcoatFresnel (0.01, 1, 5) yields clearcoat_f0 0.01, clearcoat_f90 1 and
            // clearcoat_fexp 5.
            sg.AssignAttribute< float >( "diffuse_f0", this.DiffuseFresnel.x );
            sg.AssignAttribute< float >( "diffuse_f90", this.DiffuseFresnel.y );
            sg.AssignAttribute< float >( "diffuse_fexp", this.DiffuseFresnel.z );
            sg.AssignAttribute< float >( "specular_f0", this.SpecularFresnel.x );
            sg.AssignAttribute< float >( "specular_f90", this.SpecularFresnel.y );
            sg.AssignAttribute< float >( "specular_fexp", this.SpecularFresnel.z );
            sg.AssignAttribute< float >( "clearcoat_f0", this.ClearcoatFresnel.x );
            sg.AssignAttribute< float >( "clearcoat_f90", this.ClearcoatFresnel.y );
            sg.AssignAttribute< float >( "clearcoat_fexp", this.ClearcoatFresnel.z );
            sg.AssignAttribute< float >( "specular_exponent", this.SpecularExponent );
            sg.AssignAttribute< float >( "anisotropy", this.Anisotropy );
            sg.AssignAttribute< float >( "anisotropy_rotation", this.AnisotropyRotation );
            return sg;
        }
    }
}
