/*
 * Converts a Look2 material into material implementation info for an architectural shader graph.
 * It fills a MiaMaterial parameter set from the source material's diffuse, specular, Fresnel,
 * reflection, transparency and emission settings, then writes those parameters into the graph.
 * When reflection is active, the graph switches to the clear-coat variant and gets its clear-coat
 * colour and IOR assigned directly. Two helpers turn a normal-incidence Fresnel reflectance into
 * an index of refraction, and a specular exponent into a gloss value from 0.001 to 1.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Iray;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System;
using System.IO;
using System.Reflection;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
	public static class Look2Converter
	{
		public static MaterialImplInfo ConvertLook2(Look2Material material, Boolean diffuseIsTextured, Boolean specularIsTextured)
		{
			var bsArchiMatImplInfo = new MaterialImplInfo();

			bsArchiMatImplInfo.shaderGraph = new ShaderGraph();
			bsArchiMatImplInfo.shaderGraph.ShaderGraphDecl = "bs_Architectural";
			// The shader source is looked up in the directory of the running assembly, so the .msl
			// file must be deployed next to it.
			bsArchiMatImplInfo.shaderGraph.SetSourceFile(
				Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
				"bs_architectural.msl"
			);
			bsArchiMatImplInfo.diffuseTextureParameter = "diffuse";
			bsArchiMatImplInfo.specularTextureParameter = "refl_color";
			bsArchiMatImplInfo.anisoTextureParameter = "anisotropy_rotation";
			bsArchiMatImplInfo.transparencyTextureParameter = "cutout_opacity";

			MiaMaterial material2 = new MiaMaterial();
			var anisotropyFactor = material.AnisotropyIsActive ? material.Anisotropy : 1.0f; // Old world default to 1, new world default to 0
			// The rotation is measured the opposite way: for 90 degrees this gives 2π − π/2 ≈
			// 4.712 radians.
			var anisotropyRotation = material.AnisotropyIsActive ? (Single)(2 * System.Math.PI) - material.AnisotropyRotationDegrees.DegreesToRadians() : 0f;
			var opacity = 1.0f - material.Transparency;

			material2.Anisotropy = anisotropyFactor;
			material2.AnisotropyRotation = anisotropyRotation;
			material2.BrdfFresnel = false;

			// Only untextured colours are raised to the power 2.2. Both kinds are scaled by
			// opacity, so a transparency of 0.25 keeps 75% of the diffuse colour.
			material2.DiffuseColor = (diffuseIsTextured ? material.DiffuseColor : material.DiffuseColor.Pow(2.2f)) * opacity;
			// The weight is based on the unscaled source colour, so it stays 1 even when opacity
			// drives the exported colour to zero.
			material2.DiffuseWeight = material.DiffuseColor.Max() > 0.0f ? 1.0f : 0.0f;
			material2.DiffuseRoughness = 0.0f;

			var exportSpecularBaseColor = (specularIsTextured ? material.SpecularBaseColor : material.SpecularBaseColor.Pow(2.2f)) * opacity;
			var fresnelFactor = material.FresnelIsActive ? material.Fresnel0 : 1.0f;
			var specularMultiplier = material.FresnelIsActive ? material.FresnelParameters.x + material.FresnelParameters.y : 1.0f;
			var exportedIor = 1.0f;

			if (material.ReflectionIsActive)
			{
				bsArchiMatImplInfo.shaderGraph.ShaderGraphDecl = "bs_ArchitecturalClearCoat";
				bsArchiMatImplInfo.shaderGraph.SetSourceFile(
					Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
					"bs_architectural_clearcoat.msl"
				);

				if (material.ReflectionIsColored)
				{
					bsArchiMatImplInfo.shaderGraph.AssignAttribute("clearcoat_refl_color", material.SpecularBaseColor.Pow(2.2f) * material.Reflectivity * specularMultiplier);
				}
				else
				{
					bsArchiMatImplInfo.shaderGraph.AssignAttribute("clearcoat_refl_color", Color3F.White * material.Reflectivity * specularMultiplier);
				}

				if (material.FresnelIsActive)
				{					
					// Dividing out the multiplier gives the pure Fresnel0. With Fresnel0 0.04 and
					// a multiplier of 1, the IOR is (1+0.2)/(1−0.2) = 1.5, which is also kept for
					// the refraction IOR later.
					var ior = ConvertFresnel0ToIOR(fresnelFactor / specularMultiplier);
					bsArchiMatImplInfo.shaderGraph.AssignAttribute("clearcoat_ior", ior);
					exportedIor = ior;
				}
				else
				{
					bsArchiMatImplInfo.shaderGraph.AssignAttribute("clearcoat_ior", 40.0f);
				}

				material2.Brdf0DegreeRefl = 1.0f;
				material2.ReflColor = exportSpecularBaseColor;
				material2.Reflectivity = material2.ReflColor.Max() > 0.0f ? 1.0f : 0.0f;
				material2.ReflGloss = ConvertSpecularExponentToReflGloss(material.SpecularExponent);
			}
			else
			{
				// Compatibility mode applies when the first Fresnel parameter is below 0.55 and
				// either the first two parameters do not sum to 1 within 0.01, or the third is not
				// 5 within 0.1.
				var useCompatFresnelConversion = material.FresnelParameters.x < 0.55f && (!MathHelpers.IsWithinEpsilon(material.FresnelParameters.x + material.FresnelParameters.y, 1.0f, 0.01f) || !MathHelpers.IsWithinEpsilon(material.FresnelParameters.z, 5f, 0.1f));
				
				if (material.FresnelIsActive && useCompatFresnelConversion)
				{
					// This divides by the average specular base colour, so the term is added only
					// when that average is above zero.
					var specularBaseAverage = material.SpecularBaseColor.Average();
					if (specularBaseAverage > 0.0f)
						specularMultiplier = specularMultiplier + (material.FresnelParameters.y / specularBaseAverage) * material.DiffuseColor.Average();
					// This scales the already exported diffuse colour, which is then added into
					// the reflection colour below. The Brdf0 uses the multiplier as enlarged
					// above.
					material2.DiffuseColor *= material.FresnelParameters.x;
					material2.Brdf0DegreeRefl = material.FresnelParameters.x / specularMultiplier;
					material2.ReflColor = (exportSpecularBaseColor * specularMultiplier) + material2.DiffuseColor;
					material2.Reflectivity = material2.ReflColor.Max() > 0.0f ? 1.0f : 0.0f;
				}
				else
				{
					// The floor of 0.0001 keeps the 0-degree reflectance above zero even when
					// Fresnel0 is zero or negative.
					var brdf0 = Math.Max(material.Fresnel0 / specularMultiplier, 0.0001f);

					material2.Brdf0DegreeRefl = material.FresnelIsActive ? brdf0 : 1.0f;
					if (material.FresnelIsActive)
					{
						exportedIor = ConvertFresnel0ToIOR(material2.Brdf0DegreeRefl);
					}
					material2.ReflColor = exportSpecularBaseColor * specularMultiplier;
					material2.Reflectivity = material2.ReflColor.Max() > 0.0f ? 1.0f : 0.0f;
				}

				material2.ReflGloss = ConvertSpecularExponentToReflGloss(material.SpecularExponent);
			}
			material2.ReflIsMetal = false;

			// Transparency
			{
				material2.RefrTranslucency = false;

				material2.Transparency = 0f;
				var transparencyAmount = material.Transparency;
				var transparencyColor = material.TransparencyColor.ToColor3F();
				// A near-black transparency colour is treated as white scaled by the amount: with
				// transparency 0.3, the colour becomes (0.3, 0.3, 0.3) and the amount becomes 1.
				if (transparencyColor.Max() <= 1e-06f)
				{
					transparencyColor = Color3F.White * transparencyAmount;
					transparencyAmount = 1.0f;
				}
				material2.ThinWalled = false;
				material2.RefrGloss = 1f;

				// If transparency is active, setup the correct options
				if (material.TransparencyIsActive)
				{
					// This determines the IOR used when calculating refractions
					// The number below applies when refraction is applied to the second or subsequent surface
					material2.RefrIOR = Math.Max(material.IndexOfRefraction, exportedIor);

					// If single-sided transparency is not active then use the current setup for transparency
					if (!material.TransparencySingleSided)
					{
						material2.Transparency = transparencyAmount;
						material2.RefrFalloffOn = true;
						material2.RefrFalloffDist = material.CalculateTransparencyColorDensity();
						material2.RefrFalloffColor = transparencyColor.Pow(2.2f);
						material2.RefrFalloffColorOn = true;
						material2.ThinWalled = false;
					}
					// Else if single-sided has been enabled then calculate a thin-walled transmit colour
					else
					{
						material2.Transparency = transparencyAmount;
						float absorptionConstant = 1.0f / material.TransparencyAbsorptionDistance;
						// Dividing by the reciprocal makes this thickness times absorption
						// distance. Each channel becomes 1 − (1 − c)^m, so c = 0.5 and m = 2 give
						// 0.75.
						float distanceMultiplier = material.TransparencySurfaceThickness / absorptionConstant;
						var inputColor = transparencyColor.Pow(2.2f);
						var actualOutputColor = new Color3F(
											1.0f - (float)System.Math.Pow(1.0f - inputColor.R, distanceMultiplier),
											1.0f - (float)System.Math.Pow(1.0f - inputColor.G, distanceMultiplier),
											1.0f - (float)System.Math.Pow(1.0f - inputColor.B, distanceMultiplier));

						material2.RefrFalloffOn = false;
						material2.RefrColor = actualOutputColor;
						material2.ThinWalled = true;
					}
				}
				// Else trasparency is not present on this material
				// Setup the transmit to be white (so a transparency texture will come through correctly) and thinwalled
				else
				{
					// Here the raw transparency still reaches the shader, and any nonzero value
					// makes the surface thin-walled.
					material2.Transparency = material.Transparency;
					material2.RefrFalloffColorOn = false;
					material2.ThinWalled = material.Transparency > 0f;
					material2.RefrColor = new Color3F(1.0f, 1.0f, 1.0f);
					material2.RefrIOR = 1.0f;
				}
			}

			// Emission is written only when some emissive channel is positive; otherwise
			// ExtraColor keeps the MiaMaterial's own value.
			if (material.EmissiveBaseColor.Max() > 0.0f)
			{
				material2.ExtraColor = (material.EmissiveBaseColor.Pow(2.2f) * material.EmissionIntensity).ToColor4F();
			}

			// This must run after every MiaMaterial field is set, because only the values present
			// at this point reach the graph.
			material2.WriteMiaParameters(bsArchiMatImplInfo.shaderGraph);

			return bsArchiMatImplInfo;
		}

		/// <summary>
		/// Inverts F0 = ((n−1)/(n+1))², giving n = (1+√F0)/(1−√F0). F0 0 gives 1.
		/// </summary>
		private static float ConvertFresnel0ToIOR(Single fresnel0)
		{
			var fresnel0Clamped = fresnel0;

			// The upper clamp keeps the denominator away from zero. At 0.995, the result is about
			// 1.9975/0.0025 ≈ 799.
			if (fresnel0Clamped >= 0.995f) fresnel0Clamped = 0.995f;
			if (fresnel0Clamped < 0f) fresnel0Clamped = 0.0f;

			var sqrtFresnel0 = (Single)Math.Sqrt(fresnel0Clamped);
			return (1 + sqrtFresnel0) / (1 - sqrtFresnel0);
		}

		private static float ConvertSpecularExponentToReflGloss(Single exponent)
		{
			const Single specularExponentReference = 3000000f;
			const Single minReflGlossValue = 0.001f;

			if (exponent <= 1f)
				return minReflGlossValue;

			// This equals log base 3,000,000 of (exponent − 1). For an exponent of 1001, the
			// result is ln 1000 / ln 3e6 ≈ 6.908/14.914 ≈ 0.463.
			var ret = -(Single)Math.Log(1f / (exponent - 1f), specularExponentReference);

			// An exponent of 2 yields 0 and is raised to the minimum. Exponents above 3,000,001
			// exceed 1 and are capped.
			if (ret < minReflGlossValue) return minReflGlossValue;
			if (ret > 1f) return 1f;

			return ret;
		}
	}
}
