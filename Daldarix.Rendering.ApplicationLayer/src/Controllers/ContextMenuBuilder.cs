/*
 * Turns a selected view model into the matching WPF context menu, with the selection set as its
 * data context. It then adds localized hot-key gesture text through the shared HotKeyManager. The
 * public entry point checks the selection's runtime type and delegates to one private factory per
 * menu kind. The model and part menus also receive a flag that tells them whether they serve the
 * tree view. A public static factory for part-material menus and a helper that appends duplicate,
 * cut, copy and paste items are exposed for direct use elsewhere.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.UI.Commands;
using Daldarix.UI.ContextMenus;
using Application = System.Windows.Application;

// ReSharper disable once CheckNamespace
namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class ContextMenuBuilder : IContextMenuBuilder
    {
        /// <summary>
        /// Adds shortcut gesture text to every menu this builder returns.
        /// </summary>
        private readonly HotKeyManager _hotKeyManager;

        public ContextMenuBuilder(HotKeyManager hotKeyManager)
        {
            _hotKeyManager = hotKeyManager;
        }

        /// <summary>
        /// Builds a menu for the viewport, with tree-view options turned off.
        /// </summary>
        public ContextMenu BuildContextMenuForSelection(object selection)
        {
            return BuildContextMenuForSelection(selection, false);
        }

        /// <summary>
        /// Returns null for a null selection or for a type that none of the checks below recognise,
        /// so callers must handle a missing menu.
        /// </summary>
        public ContextMenu BuildContextMenuForSelection(object selection, bool isForTreeView)
        {
            if (selection == null)
            {
                return null;
            }

            ContextMenu contextMenu = null;

            // Every check runs in turn rather than stopping at the first match. If a selection
            // matches more than one type, the last matching line decides the menu.
            if (selection is CameraViewModel) { contextMenu = BuildCameraContextMenu(selection); }
            if (selection is LightViewModel) { contextMenu = BuildLightContextMenu(selection); }
            if (selection is BaseMaterialViewModel) { contextMenu = BuildMaterialContextMenu(selection); }
            if (selection is DecalViewModel) { contextMenu = BuildDecalContextMenu(selection); }
            if (selection is CutPlaneViewModel) { contextMenu = BuildCutPlaneContextMenu(selection); }
            // Patterned instances are model view models but are excluded here, so they get no
            // model menu.
            if (selection is ModelViewModel && !(selection is PatternedInstanceVm)) { contextMenu = BuildModelContextMenu(selection, isForTreeView); }
            if (selection is PatternVm) { contextMenu = BuildPatternContextMenu(selection, isForTreeView); }
            if (selection is PartViewModel) { contextMenu = BuildPartContextMenu(selection, isForTreeView); }
            if (selection is BackgroundViewModel) { contextMenu = BuildBackgroundContextMenu(selection); }
            if (selection is BackgroundPlateViewModel) { contextMenu = BuildBackgroundPlateContextMenu(selection); }
            // Multi-selection proxies reuse the single-item menus, with the multi view model as
            // data context.
            if (selection is MultiModelViewModel) { contextMenu = BuildModelContextMenu(selection, isForTreeView); } // multimodelview is just a proxy for a call to ModelViewModel (for TreeView)
            if (selection is MultiPartViewModel) { contextMenu = BuildPartContextMenu(selection, isForTreeView); }  // multipartview is just a proxy for a call to PartViewModel (for TreeView)
            if (selection is MultiMaterialViewModel) { contextMenu = BuildMaterialContextMenu(selection); }
            if (selection is MultiCameraViewModel) { contextMenu = BuildCameraContextMenu(selection); }
            if (selection is GenericTextureViewModel) { contextMenu = BuildTextureButtonContextMenu(selection); }
            // The gesture text is only added when some menu was built.
            if (contextMenu == null)
            {
                return null;
            }

            // The menu is passed by reference, so the manager can act on the same variable this
            // method returns.
            _hotKeyManager.AddLocalizedInputGestureText(ref contextMenu);

            return contextMenu;
        }

        private static ContextMenu BuildTextureButtonContextMenu(object textureVM)
        {
            ContextMenu textureButtonContextMenu = new TextureButtonContextMenu() { DataContext = textureVM };
            return textureButtonContextMenu;
        }

        private static ContextMenu BuildCameraContextMenu(object camera)
        {
            ContextMenu cameraContextMenu = new CameraNodeContextMenu { DataContext = camera };
            return cameraContextMenu;
        }

        private static ContextMenu BuildLightContextMenu(object light)
        {
            ContextMenu lightContextMenu = new LightContextMenu { DataContext = light };
            return lightContextMenu;
   
        }

        private static ContextMenu BuildMaterialContextMenu(object material)
        {
            ContextMenu materialContextMenu = new MaterialNodeContextMenu { DataContext = material };
            return materialContextMenu;
        }

        private static ContextMenu BuildDecalContextMenu(object decal)
        {
            ContextMenu decalContextMenu = new DecalContextMenu { DataContext = decal };
            return decalContextMenu;
        }

        private static ContextMenu BuildCutPlaneContextMenu(object decal)
        {
            ContextMenu cutPlaneContextMenu = new CutPlaneContextMenu { DataContext = decal };
            return cutPlaneContextMenu;
        }

        private static ContextMenu BuildModelContextMenu(object model, bool showTreeViewOptions)
        {
            // The tree-view flag lets this menu show or hide its tree-view-only options.
            ContextMenu modelContextMenu = new ModelNodeContextMenu { DataContext = model, ShowTreeViewOptions = showTreeViewOptions };
            return modelContextMenu;
        }

        private static ContextMenu BuildPatternContextMenu(object pattern, bool showTreeViewOptions)
        {
            ContextMenu patternContextMenu = new PatternNodeContextMenu { DataContext = pattern };
            return patternContextMenu;
        }

        private static ContextMenu BuildPartContextMenu(object part, bool showTreeViewOptions)
        {
            ContextMenu partContextMenu = new PartNodeContextMenu { DataContext = part, ShowTreeViewOptions = showTreeViewOptions };
            return partContextMenu;
        }

        /// <summary>
        /// Public and static so that the viewport controller can build it directly for a picked
        /// part that has no material.
        /// </summary>
        public static ContextMenu BuildPartMaterialContextMenu(object part)
        {
            ContextMenu partContextMenu = new PartMaterialContextMenu { DataContext = part };
            return partContextMenu;
        }

        private static ContextMenu BuildBackgroundContextMenu(object background)
        {
            ContextMenu backgroundContextMenu = new BackgroundNodeContextMenu { DataContext = background };
            return backgroundContextMenu;
        }

        private static ContextMenu BuildBackgroundPlateContextMenu(object backgroundPlate)
        {
		            ContextMenu backgroundPlateContextMenu = new BackgroundPlateNodeContextMenu { DataContext = backgroundPlate };
		            return backgroundPlateContextMenu;
        }

        /// <summary>
        /// Appends Duplicate, Cut, Copy and Paste in that order after any items the menu already
        /// has. Each item takes its header and action from its routed command.
        /// </summary>
        public static void AddCutCopyPasteMenuItems(MenuBase menu)
        {
	        menu.Items.Add(new MenuItem(){Command = MainCommands.Duplicate});
            menu.Items.Add(new MenuItem() {Command = ApplicationCommands.Cut});
            menu.Items.Add(new MenuItem() {Command = ApplicationCommands.Copy});
            menu.Items.Add(new MenuItem() {Command = ApplicationCommands.Paste});
        }
    }
}
