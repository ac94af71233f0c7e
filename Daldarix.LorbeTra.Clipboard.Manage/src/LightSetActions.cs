/*
 * Clipboard and drag handling for light sets within the current scene. Paste and Duplicate each
 * deep-clone a light set and add it under the current scene's "LightSets" through the view's
 * IChanger; Paste renames the copy and Duplicate does not. Dropping copies nothing. It is allowed
 * only when source and target share one IUndoRedoDataProvider instance, and it then just makes the
 * dropped set current.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class LightSetActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new[] { typeof(ILightSetDataModel) }; }
        }

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger targetChanger = targetViewContext.Get<IChanger>();
            var newData = (ILightSetDataModel)((ICloneableWithGuids)dataModel).Clone(true);
            targetChanger.AddReference(targetViewContext.Get<IProjectCurrents>().CurrentScene, "LightSets", newData);

            var newName = objectNameManager.CreateName(newData.GetType(), newData.Name);
            ((BaseDataModel)newData).Name = newName;
            return dataModel;
        }

        public override IBaseDataModel Duplicate(IBaseDataModel dataModel, IContext viewContext)
        {
            var lightSet = dataModel as ILightSetDataModel;
            // Models of any other type raise NotSupportedException before anything is cloned.
            if (!(dataModel is ILightSetDataModel)) throw new NotSupportedException();
            var changer = viewContext.Get<IChanger>();
            var currents = viewContext.Get<IProjectCurrents>();
            var newLightSet = (LightSetDataModel)((ICloneableWithGuids)lightSet).Clone(true);
            // The lights that Clone(true) placed in the copy are discarded and replaced with a
            // fresh clone of each light of the original set.
            newLightSet.ClearLights();
            foreach (ILightDataModel light in lightSet.Lights)
            {
                var newLight = (ILightDataModel)((ICloneableWithGuids)light).Clone(true);
                newLightSet.AddLight(newLight);
            }
            changer.AddReference(currents.CurrentScene, "LightSets", newLightSet);
            return newLightSet;
        }

        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Can only drop a light set between instances of the same document viewer.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                return false;
            }
            return true;
        }

        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Drop repeats the same-provider check from CanDrop and throws NotSupportedException,
            // naming the model's type, when the documents differ.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");
            }

            var currents = targetViewContext.Get<IProjectCurrents>();
            // No clone is made: the same model is made current in the target view and returned to
            // the caller.
            MakeCurrent(baseDataModel, currents);
            return baseDataModel;
        }
    }
}
