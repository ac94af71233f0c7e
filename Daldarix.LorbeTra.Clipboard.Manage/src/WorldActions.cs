/*
 * Supplies the node actions for world data models. Pasting clones the world and adds the clone to
 * the target project's Worlds reference through the changer. Drag and drop is allowed only within
 * one document, and a drop makes the dragged world current through the target context's project
 * currents.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Base.Collections;


namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class WorldActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes => new[] { typeof(IWorldDataModel) };


        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            // Get the necessary objects 
            IChanger changer = targetViewContext.Get<IChanger>();

           // Clone 
            var localWorldDataModel = (IWorldDataModel)((ICloneableWithGuids)dataModel).Clone(true);
            // The clone is attached to the project of the target context, whatever project the
            // dragged world came from.
            var target = (IBaseDataModel)targetViewContext.Get<IDataProvider>().Project;

            changer.AddReference(target, "Worlds", localWorldDataModel); 
            return dataModel;
        }

        // Check if a drop is allowed  
        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // The two contexts count as one document only when they return the same undo/redo
            // provider instance; the comparison is by reference.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                return false;

            return true;
        }

        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Repeats the CanDrop check so that a direct call across documents throws before
            // MakeCurrent runs.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");

            IProjectCurrents currents = targetViewContext.Get<IProjectCurrents>();
            MakeCurrent(baseDataModel, currents);

            return baseDataModel;
        }
    }
}
