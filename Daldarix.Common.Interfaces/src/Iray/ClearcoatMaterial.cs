using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// Material data structure for the "clearcoat" option.
    /// </summary>
	public class ClearcoatMaterial
	{
		public Color3F ReflColor { get; set; }
        public float IndexOfRefraction { get; set; }

		public ClearcoatMaterial()
		{
			ReflColor = Color3F.White;
            // Default clear coat index of refraction 1.5, with a white reflection tint.
            IndexOfRefraction = 1.5f;
        }

        /// <summary>
        /// This builds a neuraylib "Function" that contains the properties of this clearcoat material.
        /// See MiaMaterial.cs for more details on these, but this is basically equivalent to the VRay 
        /// Clearcoat_bix material, that builds the clear coat functionality onto an existing bitmap material.
        /// </summary>
        public Function BuildNeurayShader()
        {
            Function clearcoatFunction = new Function();
            // Only two inputs are set; the layering onto a base material is done wherever this
            // function is used.
            clearcoatFunction.FunctionDecl = "Illumination_clear_coat";
            clearcoatFunction.AssignAttribute<Color3F>( "clear_coat_refl_color", this.ReflColor );
            clearcoatFunction.AssignAttribute<float>( "clear_coat_ior", this.IndexOfRefraction );
            return clearcoatFunction;
        }
    }
}
