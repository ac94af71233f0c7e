/*
 * Converts imported light data into a light data model and, when scene context is given, into its
 * animation sets. A registrar fills animatable property dictionaries from the light data and the
 * model, and the shared animation builder turns them into animations keyed by set name.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Import.PropertyRegistrars;
using Daldarix.Exchange.Common;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Common.Import.Builders
{
    [Obfuscation(Exclude = true)]
    public class LightBuilder
    {
        private readonly AnimationBuilder animationBuilder;

        public LightBuilder(AnimationBuilder animationBuilder)
        {
            this.animationBuilder = animationBuilder;
        }

        /// <summary>
        /// Passing null context means no animations are built and only the model is returned.
        /// </summary>
        public LightDataModel BuildLight(LightData lightData)
        {
            return BuildLightWithAnimations(lightData, null, null, null)?.DataModel;
        }
        
        public DataModelWithAnimations<LightDataModel> BuildLightWithAnimations(LightData lightData, SceneNodeId sceneNodeId,
            ImportSettings importSettings,
            IImportSettingsViewModel importSettingsViewModel)
        {
            var result = new DataModelWithAnimations<LightDataModel>();
            
            result.DataModel = new LightDataModel();
            result.DataModel.Name = lightData.Name;

            // Starts empty, so callers without scene context get an empty dictionary rather than
            // null. It is replaced whenever animations are built.
            result.AnimationSetNameDictionary = new Dictionary<string, IAnimationDataModel>();

            var lightDataModel = result.DataModel;

            var animatablePropertyDictionaries = new AnimatablePropertyDictionaries();

            LightDataRegistrar.RegisterProperties(animatablePropertyDictionaries, lightData, lightDataModel);

            // importSettings is only checked here; the animation builder receives the view model
            // instead.
            if (sceneNodeId != null && importSettings != null && importSettingsViewModel != null)
            {
                var animationSetNameDictionaryId =
                    animationBuilder.BuildAnimationSetNameDictionary(animatablePropertyDictionaries,
                        $"Light '{lightDataModel.Name}'", sceneNodeId, importSettingsViewModel);
                result.AnimationSetNameDictionary = animationSetNameDictionaryId;
            }

            return result;
        }
    }
}
