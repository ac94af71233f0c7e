/*
 * Registers the animated environment values under fixed channel ids, then copies the default
 * values and the plain flags onto a background model when one is given. Every value goes through
 * AnimatableValueRegistrar before any null check, and the returned defaults wait in locals until
 * the model is known. The channel ids carry no prefix, so running this twice against the same
 * dictionaries throws on the first duplicate key. The sun time is registered last, and only when
 * the model's physical-sky setting is on.
 */
using System;

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Import.PropertyRegistrars
{
    /// <summary>
    /// Copies imported environment data onto a background model and registers its animated values.
    /// </summary>
    public static class EnvironmentDataRegistrar
    {
        /// <summary>
        /// Animated values are registered even when backgroundToInitialize is null, so the
        /// dictionaries are filled either way.
        /// </summary>
        public static void RegisterProperties(Exchange.Common.Types.Animatable.AnimatablePropertyDictionaries propertyDictionaries, EnvironmentData environmentData, BackgroundDataModel backgroundToInitialize)
        {
            // Each call returns the default value whether or not the property is animated; only
            // animated ones add a channel.
            var brightness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.Brightness, "Brightness");
            // The Color4F path adds four channels, "Color-Red", "Color-Green", "Color-Blue" and
            // "Color-Alpha", or the Hue, Saturation and Value names plus Alpha in HSV mode, and it
            // converts an HSV default to RGB before returning it.
            var color = AnimatableValueRegistrar.RegisterAnimationDataForColor4F(propertyDictionaries, environmentData.Color, "Color");
            var gammaCorrection = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.GammaCorrection, "GammaCorrection");
            var imageCenterHeight = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.ImageCenterHeight, "ImageCenterHeight");
            var radius = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.Radius, "Radius");
            // The channel id "EnableReflection" matches the model property it feeds, not the
            // ReflectionEnabled source name.
            var reflectionEnabled = AnimatableValueRegistrar.RegisterAnimationDataForBool(propertyDictionaries, environmentData.ReflectionEnabled, "EnableReflection");
            var reflectivity = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.Reflectivity, "Reflectivity");
            // This value feeds GroundReflectionRoughness on the model.
            var reflectionRoughness = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.ReflectionRoughness, "ReflectionRoughness");
            var rotation = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.Rotation, "Rotation");
            var shadowIntensity = AnimatableValueRegistrar.RegisterAnimationDataForFloat(propertyDictionaries, environmentData.ShadowIntensity, "ShadowIntensity");

            if (backgroundToInitialize != null)
            {
                // Types other than Sky and FloatingSphere leave the existing BackgroundType
                // unchanged.
                if (environmentData.Type == EnvironmentData.EnvironmentType.Sky)
                {
                    // Sky and FloatingSphere both map to the same Sphere background.
                    backgroundToInitialize.BackgroundType = BackgroundType.Sphere;
                }
                else if (environmentData.Type == EnvironmentData.EnvironmentType.FloatingSphere)
                {
                    backgroundToInitialize.BackgroundType = BackgroundType.Sphere;
                }

                // These four flags are copied as plain values and get no animation channel.
                backgroundToInitialize.ShowInEnvironmentOnly = environmentData.ShowInEnvironmentOnly;
                backgroundToInitialize.FlipImageX = environmentData.FlipImageX;
                backgroundToInitialize.EnableGroundShadow = environmentData.EnableGroundShadow;
                backgroundToInitialize.FadedGroundShadow = environmentData.FadedGroundShadow;
                backgroundToInitialize.Brightness = brightness;
                backgroundToInitialize.Color = color;
                backgroundToInitialize.GammaCorrection = gammaCorrection;
                backgroundToInitialize.ImageCenterHeight = imageCenterHeight;
                backgroundToInitialize.Radius = radius;
                backgroundToInitialize.EnableReflection = reflectionEnabled;
                backgroundToInitialize.Reflectivity = reflectivity;
                backgroundToInitialize.GroundReflectionRoughness = reflectionRoughness;
                backgroundToInitialize.Rotation = rotation;
                backgroundToInitialize.ShadowIntensity = shadowIntensity;
                // Depends on the model's existing EnablePhysicalSky, which nothing here sets. The
                // returned date-time is discarded, so only the time channels get registered.
                if (backgroundToInitialize.EnablePhysicalSky)
                {
                    AnimatableValueRegistrar.RegisterAnimationForDateTime(propertyDictionaries, environmentData.SunTime);
                }
            }
        }
    }
}
