/*
 * Declares how animation data models are built, returned as dictionaries keyed by name. One method
 * builds position-matrix animations for a part from scene node data. The other turns a node's
 * animatable property dictionaries into named animation sets, guided by the import settings view
 * model.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Common.Types.Animatable;

namespace Daldarix.Common.Import.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationBuilder
    {
        IDictionary<string, IAnimationDataModel> BuildPositionMatrixAnimations(SceneNodeData sceneNodeData, string partName);
        IDictionary<string, IAnimationDataModel> BuildAnimationSetNameDictionary(AnimatablePropertyDictionaries propertyDictionaries, string animatedNodeName, SceneNodeId sceneNodeId, IImportSettingsViewModel importSettingsViewModel);
    }
}
