/*
 * Converts imported environment data into a background data model and, when scene context is
 * given, into its animations. The model is built first, and physical-sky values are copied only
 * for the sunlight environment. A registrar then fills property dictionaries, which the shared
 * animation builder turns into named animation sets. For keyframed sets with sun-time channels,
 * the code marks whether every keyframe has the same time of day and copies the sky's time zone
 * onto the animation.
 */
using System;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Import.PropertyRegistrars;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.LocalizationResources.CommonResources;

namespace Daldarix.Common.Import.Builders
{
    [Obfuscation(Exclude = true)]
    public class EnvironmentBuilder
    {
        private readonly AnimationBuilder animationBuilder;

        public EnvironmentBuilder(AnimationBuilder animationBuilder)
        {
            this.animationBuilder = animationBuilder;
        }

        /// <summary>
        /// Passing null context skips the animation step, so only the model is returned.
        /// </summary>
        public BackgroundDataModel BuildEnvironment(EnvironmentData environmentData)
        {
            return BuildEnvironmentWithAnimations(environmentData, null, null, null)?.DataModel;
        }

        public DataModelWithAnimations<BackgroundDataModel> BuildEnvironmentWithAnimations(
            EnvironmentData environmentData, SceneNodeId sceneNodeId, ImportSettings importSettings,
            IImportSettingsViewModel importSettingsViewModel)
        {
            var result = new DataModelWithAnimations<BackgroundDataModel>();

            result.DataModel = new BackgroundDataModel();
            result.DataModel.Name = environmentData.Name;

            result.DataModel.CanBeLiveUpdated = true;

            // The sunlight environment is recognised by comparing its name with the localized
            // sunlight label, formatted with an empty argument and trimmed. Any other name leaves
            // the physical sky disabled.
            if (environmentData.Name == String.Format(CommonResource.C_Sunlight, "").Trim())
            {
                result.DataModel.EnablePhysicalSky = true;
                result.DataModel.PhysicalSkyData.SunIntensity = environmentData.SunIntensity.DefaultValue;

                // The guessed zone id is copied onto every time animation further down, so it must
                // be set before that loop runs.
                result.DataModel.PhysicalSkyData.TimeZoneId =
                    TimeZoneHelpers.GuessTimeZoneId(environmentData.TimeZoneUtcOffset,
                        environmentData.SunTime.GetDefaultDateTime());

                result.DataModel.PhysicalSkyData.Latitude = (float) environmentData.NorthLatitude;
                result.DataModel.PhysicalSkyData.Longitude = (float) environmentData.EastLongitude;

                result.DataModel.PhysicalSkyData.Haze = (float)environmentData.Haze;

                result.DataModel.PhysicalSkyData.SunSize = (float)environmentData.SunDia;

                result.DataModel.PhysicalSkyData.SkyGamma = environmentData.SkyGamma;
                result.DataModel.PhysicalSkyData.SetGroundColor(environmentData.GroundColorR,
                    environmentData.GroundColorG,
                    environmentData.GroundColorB);
                result.DataModel.PhysicalSkyData.Time = environmentData.SunTime.GetDefaultDateTime();
            }

            var backgroundDataModel = result.DataModel;

            var animatablePropertyDictionaries = new AnimatablePropertyDictionaries();
            // Registration must run before the animation builder, which reads the dictionaries it
            // fills.
            EnvironmentDataRegistrar.RegisterProperties(animatablePropertyDictionaries, environmentData,
                backgroundDataModel);

            // All three context values must be present, but importSettings is only checked and
            // never passed on. Without them AnimationSetNameDictionary stays null, whereas the
            // light builder starts it empty.
            if (sceneNodeId != null && importSettings != null && importSettingsViewModel != null)
            {
                var animationSetNameDictionaryId =
                    animationBuilder.BuildAnimationSetNameDictionary(animatablePropertyDictionaries,
                        $"Environment '{backgroundDataModel.Name}'", sceneNodeId, importSettingsViewModel);
                result.AnimationSetNameDictionary = animationSetNameDictionaryId;

                foreach (var key in result.AnimationSetNameDictionary.Keys)
                {
                    if (result.AnimationSetNameDictionary[key] is KeyframedAnimationDataModel keyframeAnimationDataModel)
                    {
                        // Only keyframes with a year or sub-year time channel count. Sets with
                        // none keep IsFixedTime and TimeZoneId unchanged.
                        var keyframesWithTime = keyframeAnimationDataModel.AnimationKeyframes.Where((k) =>
                            k.ChannelData.ContainsChannelData("TimeYear") ||
                            k.ChannelData.ContainsChannelData("TimeSubYear")).ToList();

                        if (keyframesWithTime.Any())
                        {
                            var isFixedTime = true;

                            // Only the time of day is compared, so the same clock time on
                            // different dates still counts as fixed. For example, 12:00 on two
                            // days gives 43200 seconds each, which is fixed. 12:00 and 13:00
                            // differ by 3600 seconds, which ends the scan as not fixed.
                            var firstTotalInSeconds = environmentData.SunTime.GetDateTimeAt(key, keyframesWithTime.First().Time)
                                                                 .TimeOfDay.TotalSeconds;

                            foreach (var keyframeWithTime in keyframesWithTime)
                            {
                                var totalInSeconds =
                                    environmentData.SunTime.GetDateTimeAt(key, keyframeWithTime.Time).TimeOfDay.TotalSeconds;

                                // Allows floating-point noise of up to a tenth of a millisecond.
                                const double threshold = 0.0001;

                                if (Math.Abs(firstTotalInSeconds - totalInSeconds) > threshold)
                                {
                                    isFixedTime = false;
                                    break;
                                }
                            }

                            keyframeAnimationDataModel.IsFixedTime = isFixedTime;

                            keyframeAnimationDataModel.TimeZoneId = backgroundDataModel.PhysicalSkyData.TimeZoneId;
                        }
                    }
                }
            }

            return result;
        }
    }
}
