/*
 * Keeps a copy buffer of selected data models and pastes it into the current model set of the
 * view's document. CopySelectedToClipboard replaces the buffer with the current selection.
 * PasteClipboardToSelected makes the primary selection current, then, in one composite command,
 * pastes or clones every buffered item and afterwards attaches the collected animations to their
 * animation sets. The buffer outlives each paste, so one copy can be pasted many times.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Manipulate;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    /// <summary>
    /// Copies the view's selection and pastes it into the view's document through the node actions.
    /// The copied items are held here, so they are pasted from this view.
    /// </summary>
    public class CopyPasteManager : ICopyPasteManager
    {
        private readonly IViewBaseContext viewContext;
        private readonly IProjectSelection projectSelection;
        private readonly IProjectCurrents projectCurrents;
        private readonly IDataProvider dataProvider;
        private readonly IChanger changer;
        private readonly IObjectNameManager objectNameManager;
        private readonly INodeActionsManager nodeActionsManager;
        /// <summary>
        /// Holds the selected items themselves, not copies; cloning happens only at paste time, so
        /// a paste uses the items' state at that moment.
        /// </summary>
        private readonly List<IBaseDataModel> copiedDataModels = new List<IBaseDataModel>();

        public CopyPasteManager(IViewBaseContext viewContext, IProjectSelection projectSelection, IProjectCurrents projectCurrents,
            IDataProvider dataProvider, IChanger changer, IObjectNameManager objectNameManager, INodeActionsManager nodeActionsManager)
        {
            this.viewContext = viewContext;
            this.projectSelection = projectSelection;
            this.projectCurrents = projectCurrents;
            this.dataProvider = dataProvider;
            this.changer = changer;
            this.objectNameManager = objectNameManager;
            this.nodeActionsManager = nodeActionsManager;
        }

        public bool CanCopySelectedToClipboard()
        {
            // Copying needs a non-empty selection in which every item has node actions; paste
            // later calls those actions for each buffered item.
            return projectSelection.Any() && projectSelection.All(dataModel => nodeActionsManager.GetActionForNode(dataModel) != null);
        }

        public bool CanPasteClipboardToSelected()
        {
            return copiedDataModels.Count > 0;
        }

        public bool CanDeleteSelected()
        {
            return projectSelection.Any();
        }

        public void CopySelectedToClipboard()
        {
            // Clearing first makes each copy replace the buffer instead of adding to it.
            copiedDataModels.Clear();
            copiedDataModels.AddRange(projectSelection);
        }

        /// <summary>
        /// The selected item is made current first, so a selected model set, scene or world
        /// receives what is pasted. All items share one mapping and one undo step; model
        /// instances are cloned with their parts, and their animations go to the sets the
        /// originals are in.
        /// </summary>
        public void PasteClipboardToSelected()
        {
            IBaseDataModel target = projectSelection.PrimarySelection;
            if (target != null)
            {
                // The ?. skips an item without node actions, leaving the current objects as they
                // were.
                nodeActionsManager.GetActionForNode(target)?.MakeCurrent(target, projectCurrents);
            }

            var mapping = new DoubleDictionary<IBaseDataModel, IBaseDataModel>();
            // Built after MakeCurrent, so it holds the animation sets of the world that is current
            // now, each with an empty list that the clones fill.
            var animationSetToAnimations = projectCurrents.CurrentWorld.AnimationSets.ToDictionary(animationSet => animationSet, animationSet => new List<IAnimationDataModel>());

            using (changer.BeginCompositeCommand())
            {
                foreach (IBaseDataModel dataModel in copiedDataModels)
                {
                    INodeActions nodeActions = nodeActionsManager.GetActionForNode(dataModel);
                    var modelInstanceActions = nodeActions as ModelInstanceActions;
                    if (modelInstanceActions == null)
                    {
                        // The mapping passes by ref through every paste and clone, so each item
                        // sees the entries that earlier items added.
                        nodeActions.Paste(dataModel, viewContext, objectNameManager, ref mapping);
                        continue;
                    }

                    IModelInstanceDataModel clone = modelInstanceActions.SomewhatDeepClone((IModelInstanceDataModel)dataModel, dataProvider, changer,
                        ref mapping, ref animationSetToAnimations, viewContext, projectCurrents);
                    ((BaseDataModel)clone).Name = objectNameManager.CreateName(clone.GetType(), clone.Name);
                    changer.AddReference(projectCurrents.CurrentModelSet, "Models", clone);
                }

                // Animations are attached only after every item is pasted, still inside the
                // composite command, so they are undone together with it.
                foreach (var animationSet in animationSetToAnimations.Keys)
                {
                    foreach (var animation in animationSetToAnimations[animationSet])
                    {
                        changer.AddReference(animationSet, "Animations", animation);
                    }
                }
            }
        }
    }
}
