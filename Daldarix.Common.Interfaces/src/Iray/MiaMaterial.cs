/*
 * Collects the parameters of a MIA-style architectural material, with defaults, and writes each
 * one as a named attribute to a neuray attribute set. BuildNeurayShader creates a Function
 * declared as Illumination_architectural_comp_tex and fills it through WriteMiaParameters.
 * WriteMiaParameters can also be called on its own to write the same values into any AttributeSet
 * the caller already has. Some property names differ from their attribute names: ExtraColor is
 * written as additional_color and EmissionSidedness as emission_direction.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Iray
{
    ///
    /// This is the equivalent of the old MIA_material_x_passes renderable function, that renders a MIA
    /// material according to the same specification as Autodesk MIA,
    /// but better with better performance.
    ///
    public class MiaMaterial
    {
        //
		// Diffuse
		//

		public Color3F DiffuseColor { get; set; }
		public float DiffuseWeight { get; set; }
		public float DiffuseRoughness { get; set; }

		//
		// Reflection
		//

		public Color3F ReflColor { get; set; }
		public float Reflectivity { get; set; }
		public float ReflGloss { get; set; }
		public bool ReflIsMetal { get; set; }

		//
		// Refraction
		//

		public Color3F RefrColor { get; set; }		
		public float Transparency { get; set; }
		public float RefrGloss { get; set; }
		public Color3F RefrTransColor { get; set; }		
		public float RefrTransWeight { get; set; }
		public float Anisotropy { get; set; }
		public float AnisotropyRotation { get; set; }
		public float RefrIOR { get; set; }
		public bool BrdfFresnel { get; set; }
        public float Brdf0DegreeRefl { get; set; }
        public bool RefrTranslucency { get; set; }
		public float AbbeNumber { get; set; }
        /// <summary>
        /// Written as the int attribute emission_direction; this class does not check its range.
        /// </summary>
        public int EmissionSidedness { get; set; }
        public float CutoutOpacity { get; set; }
        public bool RefrFalloffOn { get; set; }
        public float RefrFalloffDist { get; set; }
        public bool RefrFalloffColorOn { get; set; }
        public Color3F RefrFalloffColor { get; set; }
        public bool ThinWalled { get; set; }
        /// <summary>
        /// Written as additional_color, the only four-component attribute that WriteMiaParameters
        /// sends.
        /// </summary>
        public Color4F ExtraColor { get; set; }
        
        public MiaMaterial()
        {
			DiffuseColor = new Color3F( 0.8f, 0.1f, 0.1f );
			// Whatever is set here is exactly what WriteMiaParameters sends for any property the
			// caller leaves untouched.
			DiffuseWeight = 0.0f;
			DiffuseRoughness = 0.10f;

			ReflColor = new Color3F( 1.0f, 1.0f, 1.0f );
			Reflectivity = 0.0f;
			ReflGloss = 1.0f;
			ReflIsMetal = false;

			RefrColor = new Color3F( 1.0f, 1.0f, 1.0f );
			Transparency = 0.0f;
			RefrGloss = 1.0f;
			RefrTransColor = new Color3F( 0.7f, 0.6f, 0.5f );
			RefrTransWeight = 0.0f;
			Anisotropy = 1.0f;
			AnisotropyRotation = 0.0f;
			RefrIOR = 1.4f;
			BrdfFresnel = false;
			Brdf0DegreeRefl = 0.2f;
			RefrTranslucency = false;
			AbbeNumber = 0.0f;
            CutoutOpacity = 1.0f;
            RefrFalloffOn = false;
            RefrFalloffDist = 0.1f;
            RefrFalloffColorOn = false;
            RefrFalloffColor = Color3F.White;
            ThinWalled = false;
            // ExtraColor starts with all four components at 0.
            ExtraColor = new Color4F(0,0,0,0);
            // The default 3 is passed unchanged as the int attribute emission_direction.
            EmissionSidedness = 3;
        }

        /// <summary>
        /// This function creates a neuray function (hence the unusual java-like capitalization here) of a MIA material using
        /// the parameters in this class.
        /// </summary>
        public Function BuildNeurayShader()
        {                      
            // Each call returns a new Function object, so building twice yields two separate
            // objects.
            Function miaFunction = new Function();
            miaFunction.FunctionDecl = "Illumination_architectural_comp_tex";
            WriteMiaParameters(miaFunction);
            return miaFunction;
        }
        
        /// <summary>
        /// This function writes the MIA attributes to a neuray-portable attribute set object.
        /// In VRay & Stellar, this is equivalent to the function call MIA_material_x(...) call.
        /// </summary>
        public void WriteMiaParameters( AttributeSet f )
        {
            // Each property is written once, under a fixed name, with no range checks in this
            // method, so any float or int value passes through unchanged. The generic argument
            // sets the attribute type: flags go as bool, colours as Color3F or Color4F, and
            // EmissionSidedness as int.
            f.AssignAttribute< Color3F >("diffuse", this.DiffuseColor );
            f.AssignAttribute< float >("diffuse_weight", this.DiffuseWeight );
            f.AssignAttribute< float >("diffuse_roughness", this.DiffuseRoughness );
            f.AssignAttribute< Color3F >("refl_color", this.ReflColor );
            f.AssignAttribute< float >("reflectivity", this.Reflectivity );
            f.AssignAttribute< float >("refl_gloss", this.ReflGloss );
            f.AssignAttribute< bool >("refl_is_metal", this.ReflIsMetal );
            f.AssignAttribute< Color3F >("refr_color", this.RefrColor ); 
            f.AssignAttribute< float >("transparency", this.Transparency ); 
            f.AssignAttribute< float >("refr_gloss", this.RefrGloss ); 
            f.AssignAttribute< Color3F >("refr_trans_color", this.RefrTransColor ); 
            f.AssignAttribute< float >("refr_trans_weight", this.RefrTransWeight ); 
            f.AssignAttribute< float >("anisotropy", this.Anisotropy );
            f.AssignAttribute< float >("anisotropy_rotation", this.AnisotropyRotation ); 
            f.AssignAttribute< float >("refr_ior", this.RefrIOR ); 
            f.AssignAttribute< bool >("brdf_fresnel", this.BrdfFresnel ); 
            f.AssignAttribute< float >("brdf_0_degree_refl", this.Brdf0DegreeRefl ); 
            f.AssignAttribute< bool >("refr_translucency", this.RefrTranslucency ); 
            // Writes after this point follow a different order from the property declarations. The
            // falloff and thin_walled values come before abbe_number, emission_direction and
            // cutout_opacity.
            f.AssignAttribute<Color4F>( "additional_color", this.ExtraColor );
            f.AssignAttribute<bool>( "refr_falloff_on", this.RefrFalloffOn);
            f.AssignAttribute<float>( "refr_falloff_dist", this.RefrFalloffDist);
            f.AssignAttribute<bool>( "refr_falloff_color_on", this.RefrFalloffColorOn);
            f.AssignAttribute<Color3F>( "refr_falloff_color", this.RefrFalloffColor);
            f.AssignAttribute<bool>("thin_walled", this.ThinWalled);
            f.AssignAttribute< float >("abbe_number", this.AbbeNumber );
            f.AssignAttribute<int>("emission_direction", this.EmissionSidedness);
            f.AssignAttribute< float >("cutout_opacity", this.CutoutOpacity );
        }
    }
}
