using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    /// <summary>
    /// Operations on ForegroundPlates
    /// </summary>
    public class ForegroundPlateActions : NodeActions
    {
        /// <summary>
        /// The data model types supported by this class
        /// </summary>
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new[] { typeof(IForegroundPlateDataModel) };
            }
        }

        /// <summary>
        /// Pastes a data model into the current scene
        /// </summary>
        /// <param name="dataModel">The data model to paste</param>
        /// <param name="targetViewContext">The context describing the scene in which to drop</param>
        /// <param name="objectNameManager">The manager used to generate new unique names of objects</param>
        /// <param name="mapping">The mapping of old to new nodes</param>
        /// <returns>
        /// Copy of the pasted data model, or the original data model if copying is not required
        /// </returns>
        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext,
            IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger changer = targetViewContext.Get<IChanger>();

            // Unlike cut planes, a foreground plate is cloned without the mapping and its
            // animations are not duplicated.
            IForegroundPlateDataModel newFgPlateDataModel = (IForegroundPlateDataModel)dataModel.Clone(true);
            // The clone is attached to the scene before it is renamed; the rename then changes an
            // object already in the document.
            changer.AddReference(targetViewContext.Get<IProjectCurrents>().Writeable().CurrentScene, "ForegroundPlates", newFgPlateDataModel);

            string name = objectNameManager.CreateName(newFgPlateDataModel.GetType(), newFgPlateDataModel.Name);
            ((BaseDataModel)newFgPlateDataModel).Name = name;

            return newFgPlateDataModel;
        }

        /// <summary>
        /// Inserts the given foreground plate data model into the proper place in the document
        /// </summary>
        /// <param name="changer">The changer object.</param>
        /// <param name="currents">The current object.</param>
        /// <param name="dataProvider">The data provider object.</param>
        /// <param name="newData">The new data object.</param>
        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(currents.Writeable().CurrentScene, "ForegroundPlates", newData);
        }

        /// <summary>
        /// Whether base data model can be dropped
        /// </summary>
        /// <param name="baseDataModel">The object</param>
        /// <param name="sourceViewContext">The source context</param>
        /// <param name="targetViewContext">The target context</param>
        /// <returns></returns>
        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {           
            //foreground plates can only be dragged and dropped between views in the same document
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drop the specified controller or node
        /// </summary>
        /// <param name="baseDataModel">The data model object we are dragging and dropping</param>
        /// <param name="sourceViewContext">The context controlling the scene the drag operation started in</param>
        /// <param name="targetViewContext">The context controlling the scene the drop operation is happening in</param>
        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            //Foreground plates just have to have their current changed
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");
            }

            IProjectCurrents currents = targetViewContext.Get<IProjectCurrents>();

            //Make the data model current
            MakeCurrent(baseDataModel, currents);

            return baseDataModel;
        }
    }
}
