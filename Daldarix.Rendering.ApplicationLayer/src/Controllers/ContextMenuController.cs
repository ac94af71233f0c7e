/*
 * Chooses and attaches the context menu for a right-click in the 3D viewport. It hit-tests the
 * click according to the current selecting mode. On a miss, it shows the viewport menu bound to
 * the viewport view model. On a hit, it asks the menu builder for a menu for the document's
 * current selection. If no menu results and the hit was a part instance without a material, it
 * falls back to the part-material menu. The chosen menu is set on the draw control and cleared
 * again when it closes.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Daldarix.UI.Commands;
using Daldarix.UI.ContextMenus;
using Application = System.Windows.Application;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Presentation.Interfaces;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.DataModel.DataModels;

// ReSharper disable once CheckNamespace
namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class ContextMenuController : IContextMenuController
    {
        private readonly IContextMenuBuilder contextMenuBuilder;
        private readonly ISelectingMode selectingMode;
        private readonly IDrawControlPicker drawControlPicker;
        private readonly DocumentViewModel documentViewModel;
        private readonly ViewportViewModel viewportViewModel;
        private readonly MainViewportController mainViewportController;

        private readonly HotKeyManager _hotKeyManager;

        public ContextMenuController(IContextMenuBuilder contextMenuBuilder, DocumentViewModel documentViewModel, IDrawControlPicker drawControlPicker, ISelectingMode selectingMode, ViewportViewModel viewportViewModel, MainViewportController mainViewportController , HotKeyManager hotKeyManager)
        {
            this.contextMenuBuilder = contextMenuBuilder;
            this.mainViewportController = mainViewportController;
            this.viewportViewModel = viewportViewModel;
            this.selectingMode = selectingMode;
            this.drawControlPicker = drawControlPicker;
            this.documentViewModel = documentViewModel;
            _hotKeyManager = hotKeyManager;
        }

        /// <summary>
        /// The gesture text is added before the data context is set. The menu is built fresh on
        /// each call.
        /// </summary>
        public ContextMenu BuildViewportContextMenu()
        {
            ContextMenu viewportContextMenu = new ViewportContextMenu();
            _hotKeyManager.AddLocalizedInputGestureText(ref viewportContextMenu);
            viewportContextMenu.DataContext = viewportViewModel;


            return viewportContextMenu;
        }
        /// <summary>
        /// The picked data model only decides whether something was hit and feeds the part-material
        /// fallback. The main menu comes from the selection view model, not from the picked object.
        /// </summary>
        public void ShowContextMenu(Point location)
        {
            IBaseDataModel hitDataModel = null;
            // The picker used depends on the mode. Model mode picks whole models, and Part and
            // PartGroup pick parts.
            if (selectingMode.CurrentMode == SelectingModes.PartGroup)
            {
                hitDataModel = drawControlPicker.PickPart(location);
            }
            else if (selectingMode.CurrentMode == SelectingModes.Model)
            {
                hitDataModel = drawControlPicker.PickModel(location);
            }
            else if (selectingMode.CurrentMode == SelectingModes.Part)
            {
                hitDataModel = drawControlPicker.PickPart(location);
            }
            else if (selectingMode.CurrentMode == SelectingModes.PartGroup)
            {
                hitDataModel = drawControlPicker.PickPartGroup(location);
            }

            // Clears any previous menu, so that if no branch below assigns one, the control is
            // left without a menu.
            mainViewportController.View.DrawControl.ContextMenu = null;

            ContextMenu contextMenu;

            if (hitDataModel == null)
            {
                mainViewportController.View.DrawControl.ContextMenu = BuildViewportContextMenu();
            }
            else
            {
                // The builder returns null for selection types it does not handle, which leads to
                // the fallback below.
                contextMenu = contextMenuBuilder.BuildContextMenuForSelection(documentViewModel.SelectionViewModel);
                if (contextMenu != null)
                {
                   _hotKeyManager.AddLocalizedInputGestureText(ref contextMenu);
                    mainViewportController.View.DrawControl.ContextMenu = contextMenu;
                }
                else if ((hitDataModel is IPartInstanceDataModel) && ((IPartInstanceDataModel)hitDataModel).Material == null)
                {
                    contextMenu = ContextMenuBuilder.BuildPartMaterialContextMenu(documentViewModel.FindViewModelFor(hitDataModel));
                    _hotKeyManager.AddLocalizedInputGestureText(ref contextMenu);
                    mainViewportController.View.DrawControl.ContextMenu = contextMenu;
                }
            }

            // Removes the menu from the draw control once it closes, so each right-click starts
            // with a freshly built menu. Each menu object is new, so the handler is attached once
            // per menu.
            if (mainViewportController.View.DrawControl.ContextMenu != null)
            {
                mainViewportController.View.DrawControl.ContextMenu.Closed += (a, b) =>
                {
                    mainViewportController.View.DrawControl.ContextMenu = null;
                };
            }
        }
    }
}
