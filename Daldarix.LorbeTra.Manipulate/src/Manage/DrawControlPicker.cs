/*
 * Finds the document data model under a viewport point. Pick turns the selecting mode into a pick
 * target, loads the project's relevant assets inside a progress job, and then asks the project
 * drawing manager to pick a node on the draw control. A hit that is a document pickable is
 * unwrapped to its data model. PickModel, PickPart and PickPartGroup only fix the mode and cast
 * the result, so each gives null when the hit has another type. The only state is the
 * collaborators set once in the constructor.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Picks the data model under a viewport point for the given selecting mode.
    /// </summary>
    public class DrawControlPicker: IDrawControlPicker
    {
        /// <summary>
        /// Supplies the DrawControl that PickNode picks against.
        /// </summary>
        private readonly IDrawController drawController;
        private readonly IProgressManager progressManager;
        private readonly IAnimationCurrents animationCurrents;
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly IProjectCurrents projectCurrents;

        /// <summary>
        /// Stores the seven dependencies without checks, and Pick uses every one of them.
        /// </summary>
        public DrawControlPicker(IProgressManager progressManager, IAnimationCurrents animationCurrents, IProjectDrawingManager projectDrawingManager, IDrawController drawController, IAnimationAssetAccessor animationAssetAccessor, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IProjectCurrents projectCurrents)
        {
            this.progressManager = progressManager;
            this.projectCurrents = projectCurrents;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.animationAssetAccessor = animationAssetAccessor;
            this.drawController = drawController;
            this.animationCurrents = animationCurrents;
            this.projectDrawingManager = projectDrawingManager;
        }

        /// <summary>
        /// Part maps to the whole window like Solid, while PartGroup maps to Part; any other mode
        /// falls back to Parameters.
        /// </summary>
        public static PickTarget ConvertSelectingModeToPickTarget(SelectingModes selectingMode)
        {
            switch (selectingMode)
            {
                case SelectingModes.Solid:
                    return PickTarget.Window;
                case SelectingModes.Model:
                    return PickTarget.Model;
                case SelectingModes.Part:
                    return PickTarget.Window;
                case SelectingModes.PartGroup:
                    return PickTarget.Part;    
                default:
                    return PickTarget.Parameters;
            }
        }
        
        /// <summary>
        /// Loads assets needed for picking before the pick so the pick sees complete geometry;
        /// returns null when nothing or a non-document item is hit.
        /// </summary>
        public IBaseDataModel Pick(System.Windows.Point position, SelectingModes selectingMode)
        {
            // The using blocks dispose the task and the job on every exit, including the early
            // return from inside the pick task.
            using (IProgressState jobState = progressManager.CreateJob(LocalizationResources.DrawingResources.DrawingResource.PassSequenceDrawer_Picking_Position_ProgressState, ProgressCategories.Drawing))
            {
                // The same jobState is passed to AcquireRelevantAssets, so its loading progress is
                // reported within this job.
                using (jobState.CreateTask(0.5f, LocalizationResources.ManipulateResources.ManipulateResource.DrawControlPicker_Loading_assets_for_picking_ProgressState))
                {
                    // The progress task weights are 0.5 for loading and 1 for picking.
                    projectAssetAcquisitionManager.AcquireRelevantAssets(projectCurrents, false, jobState);
                }
                using (jobState.CreateTask(1, LocalizationResources.DrawingResources.DrawingResource.PassSequenceDrawer_Picking_Position_ProgressState))
                {
                    // The pick target comes from ConvertSelectingModeToPickTarget, so Solid and
                    // Part modes both pick at window level here.
                    IPickable pickItem = projectDrawingManager.PickNode(animationCurrents, animationAssetAccessor, drawController.DrawControl, position, ConvertSelectingModeToPickTarget(selectingMode), true, null, jobState);
                    // A miss or a hit that is not an IDocumentPickable falls through to the null
                    // return below.
                    if (pickItem is IDocumentPickable)
                        return (pickItem as IDocumentPickable).DataModel;
                }
            }
            return null;
        }

        public IModelInstanceDataModel PickModel(System.Windows.Point position)
        {
            // Null when the hit item is not a model instance.
            return Pick(position, SelectingModes.Model) as IModelInstanceDataModel;
        }

        public IPartInstanceDataModel PickPart(System.Windows.Point position)
        {
            // Part mode uses the Window target, so the hit may be something other than a part
            // instance, and the cast then yields null.
            return Pick(position, SelectingModes.Part) as IPartInstanceDataModel;
        }

        public IPartInstanceDataModel PickPartGroup(System.Windows.Point position)
        {
            // PartGroup mode picks with the Part target, and the result is still cast to
            // IPartInstanceDataModel.
            return Pick(position, SelectingModes.PartGroup) as IPartInstanceDataModel;
        }
    }
}
