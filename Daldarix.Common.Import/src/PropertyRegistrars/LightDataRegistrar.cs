/*
 * Copies imported light data onto a light model and chooses the light type, intensity, colour and
 * placement from the imported type. Area size and the spot angles are registered with
 * AnimatableValueRegistrar before the null check. Their animation channels are therefore recorded
 * even when there is no model to fill. In every branch the intensity vector supplies two things.
 * The wattage comes from Z in HSVA mode and from W otherwise. The colour is made by dividing all
 * four components by the largest of them and keeping X, Y and Z.
 */
using System;

using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Base;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene.Types;
using bxcg = Daldarix.Common.Base.Types;
using ExchangeFloat4 = Daldarix.Exchange.Common.Types.Float4;
using ExchangeUtil = Daldarix.Common.Import.Utility.ExchangeBasicTypesConverter;


namespace Daldarix.Common.Import.PropertyRegistrars
{
    /// <summary>
    /// Maps imported lights onto the light model. Spot stays Spot, Directional stays
    /// Directional, and every other type becomes a rectangular area light.
    /// </summary>
    public static class LightDataRegistrar
    {
        public static void RegisterProperties(AnimatablePropertyDictionaries propertyDictionaries, LightData lightData, LightDataModel lightToInitialize)
        {
            float areaSize = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, lightData.AreaSize, "AreaLightSize");
            float spotAngleMin = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, lightData.SpotAngleMin, "SpotLightMinAngle");
            float spotAngleMax = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, lightData.SpotAngleMax, "SpotLightMaxAngle");

            if (lightToInitialize != null)
            {
                // These values are set before the type branches, so the spot angles are also set
                // on directional and area lights.
                lightToInitialize.AreaLightSize = areaSize;
                lightToInitialize.SpotLightMinAngle = spotAngleMin;
                lightToInitialize.SpotLightMaxAngle = spotAngleMax;
                lightToInitialize.Active = lightData.Active;

                //light intensity is in color with rgb and intensity
                if (lightData.Type == LightData.LightType.Spot)
                {
                    // In RGB mode an intensity of (2, 4, 1, 8) gives 8 watts and the colour (0.25,
                    // 0.5, 0.125), because the largest component is W itself. In HSVA mode the
                    // wattage comes from Z, but the division still runs over all four components.
                    lightToInitialize.LightType = LightTypes.Spot;

                    lightToInitialize.ActiveInHypershot = true;
                    //NOTE file format is broken in this field. It should have intensity, color, temperature and position would come separate.
                    //Assign the watts
                    lightToInitialize.PositionalIntensity = lightData.LightIntensity.ColorMode == AnimatableFloat4.ColorModes.Hsva ? lightData.LightIntensity.DefaultValue.Z : lightData.LightIntensity.DefaultValue.W;
                    //Assign the color
                    lightToInitialize.Color = ConvertToColor3(ExchangeUtil.Convert(lightData.LightIntensity.DefaultValue) * (1.0f / GetMax(lightData.LightIntensity.DefaultValue)));
                    // The spot light is oriented from its position towards the focal point. Target
                    // is a pure translation to that same focal point.
                    lightToInitialize.Position = bxcg.Matrix34.LookAt(ExchangeUtil.Convert(lightData.LightPosition.DefaultValue), ExchangeUtil.Convert(lightData.LightFocalPoint.DefaultValue));
                    lightToInitialize.Target = bxcg.Matrix34.Translation(ExchangeUtil.Convert(lightData.LightFocalPoint.DefaultValue));
                }
                else if (lightData.Type == LightData.LightType.Directional)
                {
                    lightToInitialize.LightType = LightTypes.Directional;
                    lightToInitialize.ActiveInHypershot = true;
                    //Assign the Size
                    lightToInitialize.AreaLightSize = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, lightData.AreaSize, "AreaLightSize");
                    //Assign the watts
                    lightToInitialize.DirectionalIntensity = lightData.LightIntensity.ColorMode == AnimatableFloat4.ColorModes.Hsva ? lightData.LightIntensity.DefaultValue.Z : lightData.LightIntensity.DefaultValue.W;
                    //Assign the color
                    lightToInitialize.Color = ConvertToColor3(ExchangeUtil.Convert(lightData.LightIntensity.DefaultValue) * (1.0f / GetMax(lightData.LightIntensity.DefaultValue)));
                    // A directional light looks from its position towards its position minus
                    // LightDirection, so it faces away from the stored direction. For example,
                    // position (0, 10, 0) with direction (0, 1, 0) looks at (0, 9, 0), which is
                    // straight down.
                    lightToInitialize.Position = bxcg.Matrix34.LookAt(ExchangeUtil.Convert(lightData.LightPosition.DefaultValue), ExchangeUtil.Convert(lightData.LightPosition.DefaultValue) - ExchangeUtil.Convert(lightData.LightDirection.DefaultValue));
                    // Target still comes from the focal point, not from the direction used to
                    // orient the light.
                    lightToInitialize.Target = bxcg.Matrix34.Translation(ExchangeUtil.Convert(lightData.LightFocalPoint.DefaultValue));
                }
                else//NOTE Other light types are imported as area
                {
                    // Area lights get only a Position built from the light position and the focal
                    // point. Unlike the other branches, this one does not assign Target.
                    lightToInitialize.LightType = LightTypes.Area;
                    lightToInitialize.AreaLightShape = AreaLightShapes.Rectangle;
                    lightToInitialize.ActiveInHypershot = true;
                    //Assign the Size
                    lightToInitialize.AreaLightSize = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, lightData.AreaSize, "AreaLightSize");
                    //Assign the watts
                    lightToInitialize.PositionalIntensity = lightData.LightIntensity.ColorMode == AnimatableFloat4.ColorModes.Hsva ? lightData.LightIntensity.DefaultValue.Z : lightData.LightIntensity.DefaultValue.W;
                    //Assign the color
                    lightToInitialize.Color = ConvertToColor3(ExchangeUtil.Convert(lightData.LightIntensity.DefaultValue) * (1.0f / GetMax(lightData.LightIntensity.DefaultValue)));
                    lightToInitialize.Position = bxcg.Matrix34.LookAt(ExchangeUtil.Convert(lightData.LightPosition.DefaultValue), ExchangeUtil.Convert(lightData.LightFocalPoint.DefaultValue));
                }
            }
        }

        /// <summary>
        /// Takes the largest of all four components, W included. When W holds the wattage and is
        /// the largest value, the colour is divided by it.
        /// </summary>
        private static float GetMax(ExchangeFloat4 f)
        {
            return Math.Max(f.X, Math.Max(f.Y, Math.Max(f.Z, f.W)));
        }

        /// <summary>
        /// Drops the fourth component and keeps only the scaled X, Y and Z as the colour.
        /// </summary>
        private static Color3 ConvertToColor3(bxcg.Float4 f)
        {
            return new Color3(f.X, f.Y, f.Z);
        }
    }
}
