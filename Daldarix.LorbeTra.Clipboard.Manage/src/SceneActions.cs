/*
 * Clipboard actions for scene data models, built like the model-set actions. Paste clones a scene
 * into the current world's Scenes through the context's IChanger and renames it. A drop only makes
 * the dropped scene current, and only when both views share one undo/redo provider.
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
    public class SceneActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new[] { typeof(ISceneDataModel) }; }
        }

        /// <summary>
        /// The clone is attached first and renamed afterwards with a name from objectNameManager.
        /// The clipboard model passed in is what gets returned, and mapping is left as it was.
        /// </summary>
        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext,
            IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger changer = targetViewContext.Get<IChanger>();

            ISceneDataModel sceneDataModel = (ISceneDataModel)((ICloneableWithGuids)dataModel).Clone(true);

            changer.AddReference((IBaseDataModel)
                ((IWriteableCurrents)targetViewContext.Get<IProjectCurrents>()).CurrentWorld, "Scenes",
                (IBaseDataModel)sceneDataModel);


            string newName =
                objectNameManager.CreateName(sceneDataModel.GetType(),
                    ((BaseDataModel)sceneDataModel).Name);
            ((BaseDataModel)sceneDataModel).Name = newName;

            return dataModel;
        }

        /// <summary>
        /// Returns false when the two views have different undo/redo providers, which Drop treats
        /// as different documents.
        /// </summary>
        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Throws NotSupportedException across documents. Otherwise nothing is moved: the scene is
        /// made current in the target's currents through MakeCurrent and returned.
        /// </summary>
        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");
            }

            IProjectCurrents currents = targetViewContext.Get<IProjectCurrents>();


            MakeCurrent(baseDataModel, currents);


            return baseDataModel;
        }
    }
}
