/*
 * Routes drag, drop and duplicate requests for a data model to the node-action handler that
 * supports its type. The constructor builds a fixed, ordered list of handlers; every lookup walks
 * that list and uses the first handler whose Supports accepts the model's runtime type, so list
 * order decides which handler wins when several match. When no handler matches, the checks return
 * false and the operations return null.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.ObjectPanarchy.Panarchy;
namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class NodeActionsManager : INodeActionsManager
    {
        /// <summary>
        /// Order matters here: every lookup stops at the first entry that supports the type.
        /// </summary>
        private readonly List<INodeActions> nodeActions = new List<INodeActions>();

        public IEnumerable<INodeActions> NodeActions => nodeActions;

        public NodeActionsManager()
        {
            nodeActions.Add(new AnimationActions());
            nodeActions.Add(new BackgroundActions());
            nodeActions.Add(new AnimationActions());
            nodeActions.Add(new BackgroundActions());
            nodeActions.Add(new BackgroundPlateActions());
            nodeActions.Add(new CameraActions());
            nodeActions.Add(new DecalActions());
            nodeActions.Add(new CutPlaneActions());
            nodeActions.Add(new ForegroundPlateActions());
            nodeActions.Add(new InventoryMaterialActions());
            nodeActions.Add(new InventoryTextureActions());
            nodeActions.Add(new LightSetActions());
            nodeActions.Add(new LightActions());
            nodeActions.Add(new ModelInstanceActions());
            nodeActions.Add(new PatternInstanceActions());
            nodeActions.Add(new ModelSetActions());
            nodeActions.Add(new SceneActions());
            nodeActions.Add(new WorldActions());
            nodeActions.Add(new PartInstanceActions());
        }

        public INodeActions GetActionForNode(IBaseDataModel baseDataModel)
        {
            // Same first-match rule as the members below; returns null when no handler supports
            // the type, and a null model throws on GetType.
            return (from INodeActions nodeAction in nodeActions where nodeAction.Supports(baseDataModel.GetType()) select nodeAction).FirstOrDefault();
        }

        #region INodeActionsManager Members

        public bool CanDrag(IBaseDataModel baseDataModel)
        {
            foreach (INodeActions nodeAction in nodeActions)
            {
                if (nodeAction.Supports(baseDataModel.GetType()))
                {
                    // The first matching handler's answer is final, even when it is false; later
                    // handlers in the list are not asked.
                    return nodeAction.CanDrag();
                }
            }
            return false;
        }

        public bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            foreach (INodeActions nodeAction in nodeActions)
            {
                if (nodeAction.Supports(baseDataModel.GetType()))
                {
			        return nodeAction.CanDrop(baseDataModel, sourceViewContext, targetViewContext);
                }
            }
		    return false;	
        }

        public IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext,  IContext targetViewContext)
        {
            foreach (INodeActions nodeAction in nodeActions)
            {
                if (nodeAction.Supports(baseDataModel.GetType()))
                {
			        return nodeAction.Drop(baseDataModel, sourceViewContext, targetViewContext);
                }
            }

            // Reached only when no handler supports the model's type.
            return null;
        }
	
        public IBaseDataModel Duplicate(IBaseDataModel sourceDataModel, IContext viewContext)
        {
            foreach (INodeActions nodeAction in nodeActions)
            {
                if (nodeAction.Supports(sourceDataModel.GetType()))
                {
			        return nodeAction.Duplicate(sourceDataModel, viewContext);
                }
            }
		    return null;
        }

        #endregion
    }
}
