/*
 * Turns imported scene material descriptions into animatable property registrations and, when a
 * target material is given, into starting parameter values on that material. The untyped
 * RegisterProperties entry point chooses a typed overload by testing the runtime type of the
 * material data together with the kind of target material. Most typed overloads call
 * AnimatableValueRegistrar once for each source property under a "Material-" key named after that
 * property, and keep the values those calls return. When the target is not null, they register the
 * same source data again under keys built from material parameter names and write the kept values
 * with SetValue. The class has no fields, so the property dictionaries passed in are the only
 * state the calls share.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Common.Types.Animation;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Import.PropertyRegistrars
{
    /// <summary>
    /// Handles the registration of Animatable properties for the various Material abstractions
    /// </summary>
    public static class MaterialDataRegistrar
    {
        /// <summary>
        /// Registers Animatable properties for the given MaterialData
        /// </summary>
        /// <param name="propertyDictionaries">Dictionaries into which we should register our animated properties</param>
        /// <param name="materialData">Material to register</param>
        /// <param name="materialToInitialize">Imported material to initialize</param>
        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, MaterialData materialData, UserMaterial materialToInitialize)
        {
            // Branches are tested from top to bottom and the first match wins. Each condition also
            // accepts a null target, so a caller can register animation keys without a material to
            // initialize; casting null gives null, which the overload receives. All data types
            // except GenericMdlMaterialData need a DsPbrMaterial target, and that one needs a
            // GenericMdlMaterial. A null materialData fails every `is` test and reaches the
            // ArgumentException at the end. So does a known data type paired with the other kind
            // of target, or any data type not listed here.
            if (materialData is AnisotropicMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (AnisotropicMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is ColorMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (ColorMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is EmissiveMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (EmissiveMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is GenericMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (GenericMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is GlassMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (GlassMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is LambertMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (LambertMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is MatteMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (MatteMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is MetallicPaintMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (MetallicPaintMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is MetalMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (MetalMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is PaintMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (PaintMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is PhongMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (PhongMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is PlasticMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (PlasticMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is XRayMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (XRayMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is GenericMdlMaterialData && (materialToInitialize == null || materialToInitialize is GenericMdlMaterial))
            { RegisterProperties(propertyDictionaries, (GenericMdlMaterialData)materialData, (GenericMdlMaterial)materialToInitialize); }
            else if (materialData is SubsurfaceMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (SubsurfaceMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is ThinFilmMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (ThinFilmMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else if (materialData is DsPBRMaterialData && (materialToInitialize == null || materialToInitialize is DsPbrMaterial))
            { RegisterProperties(propertyDictionaries, (DsPBRMaterialData)materialData, (DsPbrMaterial)materialToInitialize); }
            else { throw new ArgumentException("Unexcepted combination of MaterialData and UserMaterial types"); }
        }

        /// <summary>
        /// Registers Animatable properties for the given SubsurfaceMaterialData
        /// </summary>
        /// <param name="propertyDictionaries">Dictionaries into which we should register our animated properties</param>
        /// <param name="materialData">Material to register</param>
        /// <param name="materialToInitialize">Imported material to initialize</param>
        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, SubsurfaceMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // These six calls run whether or not there is a target, so the source-named keys are
            // registered in both cases. Some key names differ from their property names:
            // IndexOfRefraction is registered as "Material-Translucency" and kept as ior,
            // ColorDensity as "Material-AttenuationDistance", and ScatteringCoefficient as
            // "Material-Transparency". The specular value is kept here and written as
            // subsurfaceColor further down.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            Color3 specular = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-SpecularColor");
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-Roughness");
            float ior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-Translucency");
            float attenuationDistance = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ColorDensity, "Material-AttenuationDistance");
            float transparency = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ScatteringCoefficient, "Material-Transparency");
            // Everything from here down needs a target. The same source properties are registered
            // a second time, under parameter-name or lower-case keys, so one source curve drives
            // both its source-named entry and the matching material parameter.
            if (materialToInitialize != null)
            {
            // Store the values in the associated material parameters
            AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
            AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-" + DsPbrMaterial.SpecularMapParameterName);
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-" + DsPbrMaterial.RoughnessMapParameterName);
            // IndexOfRefraction goes under "Material-translucency", which matches the SetValue
            // below where the value kept as ior is written to "translucency". Likewise
            // ColorDensity matches attenuationDistance and ScatteringCoefficient matches
            // transparency.
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-translucency");
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ColorDensity, "Material-attenuationDistance");
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ScatteringCoefficient, "Material-transparency");

                // The diffuse color is written twice, as the diffuse map parameter and as
                // attenuationColor. "ior" gets the fixed 1.46 instead of a value read from the
                // data, and thinWalled is always false for this type.
                materialToInitialize.SetValue(DsPbrMaterial.DiffuseMapParameterName, diffuse.ToColor3F());
                materialToInitialize.SetValue(DsPbrMaterial.RoughnessMapParameterName, roughness);
                materialToInitialize.SetValue("ior", 1.46f);
                materialToInitialize.SetValue("thinWalled", false);
                materialToInitialize.SetValue("attenuationColor", diffuse.ToColor3F());
                materialToInitialize.SetValue("subsurfaceColor", specular.ToColor3F());
                materialToInitialize.SetValue("attenuationDistance", attenuationDistance);
                materialToInitialize.SetValue("translucency", ior);
                materialToInitialize.SetValue("transparency", transparency);
            }
        }

        /// <summary>
        /// Registers Animatable properties for the given AnisotropicMaterialData
        /// </summary>
        /// <param name="propertyDictionaries">Dictionaries into which we should register our animated properties</param>
        /// <param name="materialData">Material to register</param>
        /// <param name="materialToInitialize">Imported material to initialize</param>
        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, AnisotropicMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // The values returned for specular color and for both roughness components are
            // dropped. Those three properties only feed animation through their source-named keys.
            // Roughness on the material is later set to a fixed 1.0.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-SpecularColor");
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.RoughnessX, "Material-RoughnessX");
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.RoughnessY, "Material-RoughnessY");
            float ior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-IndexOfRefraction");
            float anisotropicRotation = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AnisotropyRotation, "Material-AnisotropyRotation");
            // When there is a target, diffuse, specular and index of refraction are registered
            // again under parameter keys. RoughnessX and RoughnessY get no parameter key. The
            // rotation is registered from the converted copy built below, not from the source
            // data.
            if (materialToInitialize != null)
            {
            // Store the values in the associated material parameters
            AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
            AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-" + DsPbrMaterial.SpecularMapParameterName);
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-ior");
            // The parameter holds a fraction of a turn, so its animation is divided by 2π like the
            // value below; the keys are copied, leaving the source data in radians.
            AnimatableFloat anisotropicRotationInTurns = new AnimatableFloat();
            // When the source has no animation data, the loop runs over a new empty dictionary.
            // anisotropicRotationInTurns then has no curves, but it is still registered below, so
            // the parameter key exists either way.
            foreach (KeyValuePair<string, AnimationCurveData> curve in materialData.AnisotropyRotation.ContainsAnimationData ? materialData.AnisotropyRotation.AnimationSetNameToAnimationCurveDataDictionary : new Dictionary<string, AnimationCurveData>())
            {
                // For each animation set, a new curve is stored under the same set name and filled
                // with converted keys. The value and both slopes are divided by 2π, so the curve
                // keeps its shape in the new unit. For example, a key with value 3.1416 and slope
                // out 6.2832 becomes 0.5 and 1.0. Time, interpolation type, weights and velocities
                // are copied unchanged.
                anisotropicRotationInTurns.AnimationSetNameToAnimationCurveDataDictionary[curve.Key] = new AnimationCurveData();
                anisotropicRotationInTurns.AnimationSetNameToAnimationCurveDataDictionary[curve.Key].Keys.AddRange(curve.Value.Keys.Select(key => new AnimationKeyData { Time = key.Time, Value = key.Value / MathHelpers.M_TWO_PI_F, InterpolationType = key.InterpolationType,
                    SlopeIn = key.SlopeIn / MathHelpers.M_TWO_PI_F, SlopeOut = key.SlopeOut / MathHelpers.M_TWO_PI_F, WeightIn = key.WeightIn, WeightOut = key.WeightOut, VelocityIn = key.VelocityIn, VelocityOut = key.VelocityOut }));
            }
            // Only the converted, turn-based curves are registered under the anisotropic rotation
            // parameter key. The source-named "Material-AnisotropyRotation" key registered above
            // still carries the curves in radians.
            AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, anisotropicRotationInTurns, "Material-" + DsPbrMaterial.AnisotropicRotationMapParameterName);

                materialToInitialize.SetValue(DsPbrMaterial.DiffuseMapParameterName, diffuse.ToColor3F());
                // ior is the value returned when IndexOfRefraction was registered, so it is
                // written unconverted.
                materialToInitialize.SetValue("ior", ior);
                materialToInitialize.SetValue(DsPbrMaterial.RoughnessMapParameterName, 1.0f);
                // Dividing by 2π as a float turns a rotation in radians into
                // a fraction of a full turn. For example, 1.5708 (a quarter turn) becomes 0.25,
                // and 6.2832 becomes 1.0. The animation registered for this parameter above is
                // divided the same way.
                materialToInitialize.SetValue(DsPbrMaterial.AnisotropicRotationMapParameterName, anisotropicRotation / MathHelpers.M_TWO_PI_F);
            }
        }

        /// <summary>
        /// Registers Animatable properties for the given ColorMaterialData
        /// </summary>
        /// <param name="propertyDictionaries">Dictionaries into which we should register our animated properties</param>
        /// <param name="materialData">Material to register</param>
        /// <param name="materialToInitialize">Imported material to initialize</param>

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, ColorMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // The single color is registered under "Material-Color" through the Color4F variant.
            // The same key is used by the EmissiveMaterialData overload.
            Color4F diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.Color, "Material-Color");
            if (materialToInitialize != null)
            { 
                // When there is a target, the color is registered under the emissive map key, not
                // the diffuse one. Animating it drives emission.
                AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.Color, "Material-" + DsPbrMaterial.EmissiveMapParameterName);

                // The color reaches the material in two forms. The full Color4F goes into the
                // EmissiveColor property, and its ToColor3F conversion goes into the emissionColor
                // parameter. Both intensity settings, PbrIntensity and emissionValue, are fixed at
                // 1.0.
                materialToInitialize.EmissiveColor = diffuse;
                materialToInitialize.PbrIntensity = 1.0f;
                materialToInitialize.SetValue("emissionColor", diffuse.ToColor3F());
                materialToInitialize.SetValue("emissionValue", 1.0f);
            }
        }

        /// <summary>
        /// Registers Color and Intensity. With a target, Intensity is also registered under
        /// "Material-emissionValue", the same name used by its SetValue. Unlike the
        /// ColorMaterialData overload, this one writes only parameters through SetValue and leaves
        /// the EmissiveColor and PbrIntensity properties untouched.
        /// </summary>
        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, EmissiveMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            Color4F emissive = AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.Color, "Material-Color");
            // intensity is the value returned by the registrar, so an emissive material whose
            // Intensity is 3 starts with emissionValue 3.
            float intensity = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Intensity, "Material-Intensity");
            if (materialToInitialize != null)
            { 
                AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.Color, "Material-" + DsPbrMaterial.EmissiveMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Intensity, "Material-emissionValue");
                
                materialToInitialize.SetValue("emissionColor", emissive.ToColor3F());
                materialToInitialize.SetValue("emissionValue", intensity);
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, GenericMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // Ten source properties are registered. EmissiveColor and DiffusionColor use the
            // Color4F variant and the rest use Color3 or float. The local named translucency holds
            // TransparencyColor.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            Color3 specular = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-SpecularColor");
            Color4F emissive = AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.EmissiveColor, "Material-EmissiveColor");
            Color4F diffusion = AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.DiffusionColor, "Material-DiffusionColor");
            float ior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-IndexOfRefraction");
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-Roughness");
            Color3 translucency = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.TransparencyColor, "Material-TranslucencyColor");
            float abbeNumber = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AbbeNumber, "Material-AbbeNumber");
            float transparency = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Transparency, "Material-Transparency");
            float colorDensity = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ColorDensity, "Material-ColorDensity");

            // twoSided holds the negation of TwoSidedRendering and is what gets written to
            // thinWalled. Data with TwoSidedRendering false gives thinWalled true, and data with
            // it true gives false.
            bool twoSided = !materialData.TwoSidedRendering;
            if (materialToInitialize != null)
            { 
                // The keys registered for the target follow the SetValue names further down.
                // DiffusionColor goes to subsurfaceColor, TransparencyColor to attenuationColor,
                // ColorDensity to attenuationDistance, AbbeNumber to abbeNumber and Transparency
                // to transparency. Diffuse, specular, emissive and roughness use the
                // parameter-name constants.
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-" + DsPbrMaterial.SpecularMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.EmissiveColor, "Material-" + DsPbrMaterial.EmissiveMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.DiffusionColor, "Material-subsurfaceColor");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-ior");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-" + DsPbrMaterial.RoughnessMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.TransparencyColor, "Material-attenuationColor");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AbbeNumber, "Material-abbeNumber");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Transparency, "Material-transparency");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ColorDensity, "Material-attenuationDistance");

                // Specular color is written as specularTint and diffuse color as albedo. Both use
                // the Color3F form from ToColor3F.
                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
                materialToInitialize.SetValue("specularTint", specular.ToColor3F());
                materialToInitialize.SetValue("emissionColor", emissive.ToColor3F());
                materialToInitialize.SetValue("ior", ior);
                materialToInitialize.SetValue("attenuationColor", translucency.ToColor3F());
                materialToInitialize.SetValue("attenuationDistance", colorDensity);
                materialToInitialize.SetValue("roughness", roughness);
                materialToInitialize.SetValue("subsurfaceColor", diffusion.ToColor3F());
                materialToInitialize.SetValue("thinWalled", twoSided);
                // The emission switch depends on the value Max() returns for the converted
                // emissive color, with a threshold of 0.001. If Max() returns 0.0005,
                // emissionValue is 0 and normalization is false. If it returns 0.2, emissionValue
                // is 1 and normalization is true. So the color's brightness is carried by
                // emissionColor, not by emissionValue.
                materialToInitialize.SetValue("emissionValue", (emissive.ToColor3F().Max() > 0.001f) ? 1f : 0f);
                materialToInitialize.SetValue("emissionEnergyNormalization", (emissive.ToColor3F().Max() > 0.001f));
                materialToInitialize.SetValue("abbeNumber", abbeNumber);
                materialToInitialize.SetValue("transparency", transparency); 
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, GlassMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // Only IndexOfRefractionIn is read for the index of refraction. GlassColor is
            // registered once here under its source name and, with a target, twice more: under the
            // diffuse map key and under "Material-attenuationColor".
            Color3 attenuation = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.GlassColor, "Material-GlassColor");
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-Roughness");
            float ior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefractionIn, "Material-IndexOfRefraction");
            float colorDensity = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ColorDensity, "Material-ColorDensity");
            float abbeNumber = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AbbeNumber, "Material-AbbeNumber");
            // As in the generic overload, twoSided is the negation of TwoSidedRendering and is
            // later written as thinWalled.
            bool twoSided = !materialData.TwoSidedRendering;
            if (materialToInitialize != null)
            { 
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.GlassColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.GlassColor, "Material-attenuationColor");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-" + DsPbrMaterial.RoughnessMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefractionIn, "Material-ior");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ColorDensity, "Material-attenuationDistance");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AbbeNumber, "Material-abbeNumber");

                materialToInitialize.SetValue("ior", ior);
                materialToInitialize.SetValue("abbeNumber", abbeNumber);
                materialToInitialize.SetValue("roughness", roughness);
                materialToInitialize.SetValue("attenuationDistance", colorDensity);
                // transparency is fixed at 1.0 for every glass. For data with TwoSidedRendering
                // false, albedo is the glass color, attenuationColor is black and thinWalled is
                // true. For data with it true, albedo is white, attenuationColor is the glass
                // color and thinWalled is false. The glass color therefore tints either the
                // surface or the volume, never both.
                materialToInitialize.SetValue("transparency", 1.0f);
                materialToInitialize.SetValue("albedo", twoSided ? attenuation.ToColor3F() : Color3F.White);
                materialToInitialize.SetValue("attenuationColor", ! twoSided ? attenuation.ToColor3F() : Color3F.Black);
                materialToInitialize.SetValue("thinWalled", twoSided); 
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, LambertMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // Both colors are registered under their source names. Only the diffuse color gets a
            // parameter key and is written to the material; EmissiveColor stays under
            // "Material-EmissiveColor" alone.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            Color4F emissive = AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.EmissiveColor, "Material-EmissiveColor");
            if (materialToInitialize != null)
            { 
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);

                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
                // Roughness is fixed at 1.0, since this data type carries no roughness of its own.
                materialToInitialize.SetValue("roughness", 1.0f);
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, MatteMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // Handled like the Lambert overload without an emissive color. The diffuse color
            // becomes albedo, and roughness is fixed at 1.0.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            if (materialToInitialize != null)
            { 
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);

                materialToInitialize.SetValue("roughness", 1.0f);
                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, MetallicPaintMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // Seven source properties are registered under source names. Note that the two
            // roughness keys spell "Clearcoat" and "Metal" as shown, not after the parameter
            // names.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.BaseColor, "Material-BaseColor");
            Color3 metal = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.MetalColor, "Material-MetalColor");
            float clear = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ClearCoat, "Material-ClearCoat");
            float clearroughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ClearCoatRoughness, "Material-ClearcoatRoughness");
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.MetalRoughness, "Material-MetalRoughness");
            float coverage = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.MetalCoverage, "Material-MetalCoverage");
            Color3 edge = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.BaseEdgeColor, "Material-BaseEdgeColor");
            if (materialToInitialize != null)
            { 
                // The metal layer maps onto flake parameters: MetalColor to flake color,
                // MetalRoughness to flake roughness and MetalCoverage to flake coverage.
                // BaseEdgeColor goes to the flip-flop color key.
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.BaseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.MetalColor, "Material-" + DsPbrMaterial.FlakeColorMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ClearCoat, "Material-" + DsPbrMaterial.ClearCoatMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ClearCoatRoughness, "Material-" + DsPbrMaterial.ClearCoatRoughnessMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.MetalRoughness, "Material-" + DsPbrMaterial.FlakeRoughnessMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.MetalCoverage, "Material-" + DsPbrMaterial.FlakeCoverageMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.BaseEdgeColor, "Material-" + DsPbrMaterial.FlipFlopColorMapParameterName);

                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
                // metallic is fixed at 1.0, and flakeSize and flipFlop are fixed at 0 because the
                // data has no matching properties.
                materialToInitialize.SetValue("metallic", 1.0f);
                materialToInitialize.SetValue("clearcoat", clear);
                // Only the written starting values are doubled. A ClearCoatRoughness of 0.25
                // becomes clearcoatRoughness 0.5, and a MetalRoughness of 0.3 becomes
                // flakeRoughness 0.6. The curves registered above come from the unscaled source
                // properties.
                materialToInitialize.SetValue("clearcoatRoughness", clearroughness * 2f);
                materialToInitialize.SetValue("flakeCoverage", coverage);
                materialToInitialize.SetValue("flakeRoughness", roughness * 2f);
                materialToInitialize.SetValue("flakeSize", 0.0f);
                materialToInitialize.SetValue("flipFlop", 0.0f);
                materialToInitialize.SetValue("flakeColor", metal.ToColor3F());
                materialToInitialize.SetValue("flipFlopColor", edge.ToColor3F()); 
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, MetalMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // The local named diffuse holds the specular color. The specular color is registered
            // under the diffuse map key and written as albedo, so it colors the whole surface.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-SpecularColor");
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-Roughness");
            if (materialToInitialize != null)
            { 
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-" + DsPbrMaterial.RoughnessMapParameterName);

                materialToInitialize.SetValue("roughness", roughness);
                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, PaintMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // These three registrations use source names only. Even with a target, no property is
            // registered under a parameter key.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            float clear = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ClearCoat, "Material-ClearCoat");
            // The clear coat roughness is kept as roughness and is used twice below: unchanged as
            // clearcoatRoughness, and doubled as flakeRoughness. For example, 0.2 gives 0.2 and
            // 0.4.
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ClearCoatRoughness, "Material-ClearcoatRoughness");
            if (materialToInitialize != null)
            {
                // The diffuse color is reused for albedo, flakeColor and flipFlopColor. Base
                // roughness is fixed at 0.85, metallic at 1.0, and flake coverage, flake size and
                // flip-flop at 0.
                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
                materialToInitialize.SetValue("flakeColor", diffuse.ToColor3F());
                materialToInitialize.SetValue("flipFlopColor", diffuse.ToColor3F());
                materialToInitialize.SetValue("roughness", 0.85f);
                materialToInitialize.SetValue("metallic", 1.0f);
                materialToInitialize.SetValue("clearcoat", clear);
                materialToInitialize.SetValue("clearcoatRoughness", roughness);
                materialToInitialize.SetValue("flakeCoverage", 0.0f);
                materialToInitialize.SetValue("flakeRoughness", roughness * 2);
                materialToInitialize.SetValue("flakeSize", 0.0f);
                materialToInitialize.SetValue("flipFlop", 0.0f);
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, PhongMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // All three colors are registered under source names and, with a target, under
            // parameter keys. Only diffuse and specular are written to the material, as albedo and
            // specularTint.
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            Color4F emissive = AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.EmissiveColor, "Material-EmissiveColor");
            Color3 specular = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-SpecularColor");
            if (materialToInitialize != null)
            {
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, materialData.EmissiveColor, "Material-" + DsPbrMaterial.EmissiveMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-" + DsPbrMaterial.SpecularMapParameterName);

                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
                materialToInitialize.SetValue("specularTint", specular.ToColor3F());
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, PlasticMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            Color3 diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-DiffuseColor");
            Color3 specular = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-SpecularColor");
            // The local diff_transmit holds DiffuseTransmission. With a target, Transmission is
            // registered and written as attenuationColor, and DiffuseTransmission as
            // subsurfaceColor.
            Color3 transmit = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.Transmission, "Material-Transmission");
            Color3 diff_transmit = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseTransmission, "Material-DiffuseTransmission");
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-Roughness");
            float ior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-IndexOfRefraction");
            if (materialToInitialize != null)
            {
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.SpecularColor, "Material-" + DsPbrMaterial.SpecularMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.Transmission, "Material-attenuationColor");
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.DiffuseTransmission, "Material-subsurfaceColor");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-" + DsPbrMaterial.RoughnessMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-ior");

                materialToInitialize.SetValue("albedo", diffuse.ToColor3F());
                materialToInitialize.SetValue("roughness", roughness);
                materialToInitialize.SetValue("ior", ior);
                materialToInitialize.SetValue("specularTint", specular.ToColor3F());
                materialToInitialize.SetValue("attenuationColor", transmit.ToColor3F());
                materialToInitialize.SetValue("subsurfaceColor", diff_transmit.ToColor3F());
                // The data has no attenuation distance or thin-wall flag, so attenuationDistance
                // is fixed at 1.0 and thinWalled at false.
                materialToInitialize.SetValue("attenuationDistance", 1.0f);
                materialToInitialize.SetValue("thinWalled", false); 
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, XRayMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // The Color3F registrar variant is used here, so the returned color is written to
            // albedo directly, with no ToColor3F conversion.
            Color3F diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.Color, "Material-Color");
            if (materialToInitialize != null)
            { 
                AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.Color, "Material-" + DsPbrMaterial.DiffuseMapParameterName);

                materialToInitialize.SetValue("albedo", diffuse);
            }
        }

        /// <summary>
        /// Registers Animatable properties for the given GenericMdlMaterialData
        /// </summary>
        /// <param name="propertyDictionaries">Dictionaries into which we should register our animated properties</param>
        /// <param name="materialData">Material to register</param>
        /// <param name="materialToInitialize">Imported material to initialize</param>
        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, GenericMdlMaterialData materialData, GenericMdlMaterial materialToInitialize)
        {
            // Nothing is registered for this type, and propertyDictionaries is not read. With a
            // null target the call does nothing. Otherwise the data's MdlFileName is copied to the
            // target's MdlMaterialDataBaseName, and MdlFilePath to MdlFilePath.
            if (materialToInitialize != null)
            {
                materialToInitialize.MdlMaterialDataBaseName = materialData.MdlFileName;
                materialToInitialize.MdlFilePath = materialData.MdlFilePath; 
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, ThinFilmMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // Only three properties come from the data: GlassColor, kept as attenuation and
            // written as albedo, together with index of refraction and roughness. All other
            // parameters below are fixed.
            Color3 attenuation = AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.GlassColor, "Material-GlassColor");
            float ior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-IndexOfRefraction");
            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-Roughness");

            if (materialToInitialize != null)
            { 
                AnimatableValueRegistrar.RegisterAnimationDataForColor3(propertyDictionaries, materialData.GlassColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.IndexOfRefraction, "Material-ior");
                AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Roughness, "Material-" + DsPbrMaterial.RoughnessMapParameterName);

                materialToInitialize.SetValue("albedo", attenuation.ToColor3F());
                materialToInitialize.SetValue("roughness", roughness);
                materialToInitialize.SetValue("ior", ior);
                // The fixed values give a thin-walled surface with white specular tint and black
                // attenuation and subsurface colors. Attenuation distance, translucency and
                // transparency are each 1.
                materialToInitialize.SetValue("specularTint", Color3F.White);
                materialToInitialize.SetValue("attenuationColor", Color3F.Black);
                materialToInitialize.SetValue("subsurfaceColor", Color3F.Black);
                materialToInitialize.SetValue("thinWalled", true);
                materialToInitialize.SetValue("attenuationDistance", 1f);
                materialToInitialize.SetValue("translucency", 1f);
                materialToInitialize.SetValue("transparency", 1f);
            }
        }

        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, DsPBRMaterialData materialData, DsPbrMaterial materialToInitialize)
        {
            // This overload returns before any registration when the target is null. For this data
            // type alone, a null target leaves the dictionaries unchanged, whereas the other
            // overloads still register their source-named keys.
            if (materialToInitialize == null)
                return;
                
            // From here on, each property is registered once, directly under its parameter key,
            // and the returned value is written straight away. No source-named key is made. Keys
            // come either from DsPbrMaterial constants or from lower-case names matching the
            // SetValue parameter.
            Color3F diffuse = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.BaseColor, "Material-" + DsPbrMaterial.DiffuseMapParameterName);
                materialToInitialize.SetValue("albedo", diffuse);

            float metallic = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.PbrMetallic, "Material-" + DsPbrMaterial.MetallicMapParameterName);
                materialToInitialize.SetValue("metallic", metallic);

            float roughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.PbrRoughness, "Material-" + DsPbrMaterial.RoughnessMapParameterName);
                materialToInitialize.SetValue("roughness", roughness);

            // Anisotropy and its rotation are written as given. Unlike the AnisotropicMaterialData
            // overload, the rotation is not divided by 2π here.
            float aniso = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Anisotropy, "Material-" + DsPbrMaterial.AnisotropicMapParameterName);
                materialToInitialize.SetValue("anisotropy", aniso);

            float raniso = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AnisotropyRotation, "Material-" + DsPbrMaterial.AnisotropicRotationMapParameterName);
                materialToInitialize.SetValue("anisotropyRotation", raniso);

            float transparency = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.PbrTransparency, "Material-transparency");
                materialToInitialize.SetValue("transparency", transparency);

            float specular = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.PbrSpecular, "Material-" + DsPbrMaterial.SpecularFactorMapParameterName);
                materialToInitialize.SetValue("specular", specular);

            Color3F pspecular = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.PbrSpecularColor, "Material-" + DsPbrMaterial.SpecularMapParameterName);
                materialToInitialize.SetValue("specularTint", pspecular);

            Color3F scolor = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.SheenColor, "Material-" + DsPbrMaterial.SheenColorMapParameterName);
                materialToInitialize.SetValue("sheenColor", scolor);

            float sroughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.SheenRoughness, "Material-" + DsPbrMaterial.SheenRoughnessMapParameterName);
                materialToInitialize.SetValue("sheenRoughness", sroughness);

            float ccamount = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.PbrClearcoatAmount, "Material-" + DsPbrMaterial.ClearCoatMapParameterName);
                materialToInitialize.SetValue("clearcoat", ccamount);

            float ccroughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.PbrClearcoatRoughness, "Material-" + DsPbrMaterial.ClearCoatRoughnessMapParameterName);
                materialToInitialize.SetValue("clearcoatRoughness", ccroughness);

            // The metal properties map onto flakes: MetalCoverage goes to flake coverage,
            // MetalDistribution to flake size and MetalRoughness to flake roughness.
            float fcoverage = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.MetalCoverage, "Material-" + DsPbrMaterial.FlakeCoverageMapParameterName);
                materialToInitialize.SetValue("flakeCoverage", fcoverage);

            float fsize = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.MetalDistribution, "Material-" + DsPbrMaterial.FlakeSizeMapParameterName);
                materialToInitialize.SetValue("flakeSize", fsize);

            Color3F fcolor = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.MetalFlakeColor, "Material-" + DsPbrMaterial.FlakeColorMapParameterName);
                materialToInitialize.SetValue("flakeColor", fcolor);

            float froughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.MetalRoughness, "Material-" + DsPbrMaterial.FlakeRoughnessMapParameterName);
                materialToInitialize.SetValue("flakeRoughness", froughness);

            Color3F fbcolor = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.FlipFlopColor, "Material-" + DsPbrMaterial.FlipFlopColorMapParameterName);
                materialToInitialize.SetValue("flipFlopColor", fbcolor);

            float fbamount = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.FlipFlopAmount, "Material-" + DsPbrMaterial.FlipFlopAmountMapParameterName);
                materialToInitialize.SetValue("flipFlop", fbamount);

            Color3F ecolor = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.EmissiveColor, "Material-" + DsPbrMaterial.EmissiveMapParameterName);
                materialToInitialize.SetValue("emissionColor", ecolor);


            // The emission intensity is read from EmissionValue and registered as
            // "Material-emissionValue". It does not depend on the emissive color, unlike the
            // threshold rule in the generic overload.
            float eintensity = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.EmissionValue, "Material-emissionValue");
            materialToInitialize.SetValue("emissionValue", eintensity);

            // The mode is registered with the integer variant. The int goes to SetDsPbrEnumValue
            // instead of SetValue, which receives it as it stands.
            int eemissionmode = AnimatableValueRegistrar.RegisterAnimationDataForInteger(propertyDictionaries, materialData.EmissionMode, "Material-emissionMode");
            materialToInitialize.SetDsPbrEnumValue("emissionMode", eemissionmode);

            // The emission normalization and thin-wall flags use the bool registrar variant and
            // are written as given, with no negation.
            bool enorm = AnimatableValueRegistrar.RegisterAnimationDataForBool(propertyDictionaries, materialData.IsEmissionNormalized, "Material-isEmissionNormalized");
            materialToInitialize.SetValue("emissionEnergyNormalization", enorm);

            bool thinned = AnimatableValueRegistrar.RegisterAnimationDataForBool(propertyDictionaries, materialData.IsThinWalled, "Material-isThinWalled");
            materialToInitialize.SetValue("thinWalled", thinned);


            // The volume properties follow: index of refraction, Abbe number, attenuation color
            // and attenuation distance. Each has a lower-case key equal to its SetValue name.
            float ior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.PbrIor, "Material-ior");
            materialToInitialize.SetValue("ior", ior);

            float abbenumber = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AbbeNumber, "Material-abbeNumber");
            materialToInitialize.SetValue("abbeNumber", abbenumber);

            Color3F acolor = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.AttenuationColor, "Material-attenuationColor");
            materialToInitialize.SetValue("attenuationColor", acolor);

            float adistance = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.AttenuationDistance, "Material-attenuationDistance");
            materialToInitialize.SetValue("attenuationDistance", adistance);

            // CutOutOpacity is registered under the key built from TransparencyMapParameterName,
            // and its value is written as cutoutOpacity. The transparency value above is
            // registered separately as "Material-transparency".
            float ctrans = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.CutOutOpacity, "Material-" + DsPbrMaterial.TransparencyMapParameterName);
            materialToInitialize.SetValue("cutoutOpacity", ctrans);

            float trans = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.Translucency, "Material-translucency");
            materialToInitialize.SetValue("translucency", trans);

            Color3F tcolor = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.TranslucencyColor, "Material-translucencyColor");
            materialToInitialize.SetValue("translucencyColor", tcolor);

            // Subsurface anisotropy and the three thin-film properties are written as given; their
            // keys are the lower-case parameter names.
            float subaniso = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.SubSurfaceAnisotropy, "Material-subsurfaceAnisotropy");
            materialToInitialize.SetValue("subsurfaceAnisotropy", subaniso);

            float thinfilm = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ThinFilmAmount, "Material-thinFilm");
            materialToInitialize.SetValue("thinFilm", thinfilm);

            float thinthick = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ThinFilmThickness, "Material-thinFilmThickness");
            materialToInitialize.SetValue("thinFilmThickness", thinthick);

            float thinior = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, materialData.ThinFilmIOR, "Material-thinFilmIor");
            materialToInitialize.SetValue("thinFilmIor", thinior);

            Color3F subsurfaceColor = AnimatableValueRegistrar.RegisterAnimationDataForColor3F(propertyDictionaries, materialData.SubSurfaceColor, "Material-subSurfaceColor");
              // The subsurface color is registered under "Material-subSurfaceColor" and written as
              // subsurfaceColor. It is the last parameter this overload sets.
              materialToInitialize?.SetValue("subsurfaceColor", subsurfaceColor);
        }
    }
}
