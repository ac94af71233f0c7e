/*
 * Connects the main document view's palettes and models tree to handlers that build context menus,
 * start drag-and-drop, pick the current camera, environment or backplate, and play a video decal's
 * thumbnail on hover. SetView attaches every handler, so no event reaches this controller until it
 * has been called. The hover handler, the drag handler and the timer tick share the hovered decal
 * view model and the timer: hovering starts the timer, and leaving the decal or starting a drag
 * stops it. When the current configuration is locked, a drag does not start; instead the viewport
 * border flashes red, and the completion handler restores the saved border brush.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.ListView;
using Daldarix.Presentation.BasicControls.TreeView;
using Daldarix.Raytrace.Neuray.Viewer.Thumbnail;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.UI.Main;
using Daldarix.UI.Palette;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Holds no state beyond its injected services, the attached view, the hovered video decal and
    /// the viewport control found during a locked drag.
    /// </summary>
    public class MainDocumentViewController
    {
        private readonly IContextMenuBuilder contextMenuBuilder;
        private readonly DocumentViewModel viewModel;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly ISelectingMode selectingMode;
        private readonly HotKeyManager _hotKeyManager;
        /// <summary>
        /// Ticks only between a hover over a video decal and the next hover elsewhere or drag; each
        /// tick asks for a new frame of the dynamic thumbnail.
        /// </summary>
        private readonly DispatcherTimer _videoDecalThumbnailTimer;
        private readonly IDocumentBaseContext _context;
        private MainDocumentControl view;
        /// <summary>
        /// The decal view model under the mouse, read by each timer tick; null whenever the timer
        /// is stopped by these handlers.
        /// </summary>
        private BaseDataModelViewModel<IDecalDataModel> _vidBaseDataModelViewModel;
        /// <summary>
        /// Border brush saved before the locked animation replaces it, restored by the completion
        /// handler.
        /// </summary>
        private System.Windows.Media.Brush currentDrawControlBorderBrush;
        /// <summary>
        /// Set only by ListViewItemsDrag when the configuration is locked; null until then, which
        /// makes RunConfigurationLockedAnimation do nothing.
        /// </summary>
        private DrawControl drawControl;

        public MainDocumentViewController(IContextMenuBuilder contextMenuBuilder, DocumentViewModel viewModel,
                                            IAnimationDataProvider animationDataProvider, ISelectingMode selectingMode, HotKeyManager hotKeyManager, IDocumentBaseContext context)
        {
            this.contextMenuBuilder = contextMenuBuilder;
            this.selectingMode = selectingMode;
            this.animationDataProvider = animationDataProvider;

            this.viewModel = viewModel;
            _hotKeyManager = hotKeyManager;
            _context = context;
            // Background priority keeps thumbnail updates behind input and layout work; the 10 ms
            // interval sets how often a new frame is requested.
            _videoDecalThumbnailTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = new TimeSpan(0, 0, 0, 0, 10) };
            _videoDecalThumbnailTimer.Tick += PlayDynamicThumbnail;
            MaterialUiGenerator.Setup(contextMenuBuilder);
        }

        /// <summary>
        /// Handlers are attached to the new view only; nothing is detached from a view set earlier.
        /// </summary>
        public void SetView(MainDocumentControl newView)
        {
            view = newView;
            AttachListViewHandlers();
        }

        /// <summary>
        /// Uses AddHandler on routed events, so item events bubbling out of each palette reach the
        /// controller. The same drag handler serves all three palettes, while right-click and
        /// double-click get one handler per palette.
        /// </summary>
        private void AttachListViewHandlers()
        {
            view.MaterialsPaletteView.AddHandler(ExtendedListView.ListViewItemsDragEvent,
                 new ListViewItemsEventHandler(ListViewItemsDrag));

            view.CameraPaletteView.AddHandler(ExtendedListView.ListViewItemsDragEvent,
                new ListViewItemsEventHandler(ListViewItemsDrag));

            view.ScenePaletteView.AddHandler(ExtendedListView.ListViewItemsDragEvent,
                new ListViewItemsEventHandler(ListViewItemsDrag));

            view.ModelsTreeView.AddHandler(ExtendedTreeView.TreeViewItemRightClickEvent,
                new TreeViewItemsEventHandler(ModelItemRightClick));

            view.CameraPaletteView.AddHandler(ExtendedListView.ListViewItemRightClickEvent,
                new ListViewItemsEventHandler(CameraItemRightClick));

            view.MaterialsPaletteView.AddHandler(ExtendedListView.ListViewItemRightClickEvent,
                new ListViewItemsEventHandler(MaterialItemRightClick));

            view.MaterialsPaletteView.AddHandler(ExtendedListView.ListViewItemShiftRightClickEvent,
                new ListViewItemsEventHandler(MaterialItemShiftRightClick));

            view.ScenePaletteView.AddHandler(ExtendedListView.ListViewItemRightClickEvent,
                new ListViewItemsEventHandler(EnvironmentItemRightClick));

            view.CameraPaletteView.AddHandler(ExtendedListView.ListViewItemDoubleClickEvent,
                new ListViewItemsEventHandler(CameraItemDoubleClick));

            view.ScenePaletteView.AddHandler(ExtendedListView.ListViewItemDoubleClickEvent,
                new ListViewItemsEventHandler(EnvironmentItemDoubleClick));

            // Material double-clicks go straight to PaletteItemDoubleClick, with no current item
            // set first.
            view.MaterialsPaletteView.AddHandler(ExtendedListView.ListViewItemDoubleClickEvent,
                 new ListViewItemsEventHandler(PaletteItemDoubleClick));

            view.MaterialsPaletteView.AddHandler(ExtendedListView.ListViewItemMouseOverEvent,
                 new ListViewItemsEventHandler(MouseOverVideoDecal));
        }

        #region Event Handlers

        /// <summary>
        /// Sets the models tree context menu for a right-click. The menu is built from the
        /// document's SelectionViewModel, not from the clicked items, which only decide whether a
        /// menu is shown. An empty or null item list gives the background menu instead.
        /// </summary>
        private void ModelItemRightClick(object sender, ListViewItemsEventArgs args)
        {
            // Only a NodeViewModelTreeView sender asks the builder for an expanded menu.
            bool shouldExpandContextMenu = sender is NodeViewModelTreeView;

            if (args.Items != null && args.Items.Count > 0)
            {
                // Collects the distinct runtime types in the selection. For example, two parts and
                // one group give two types, so no menu is shown.
                List<Type> s_selectionTypes = new List<Type>();

                foreach (object o_roe in args.Items)
                {
                    Type o_type = o_roe.GetType();
                    if (!s_selectionTypes.Contains(o_type))
                    {
                        s_selectionTypes.Add(o_type);
                    }
                }

                // A menu is built only for a selection of one type that also has a selection view
                // model; any other case clears the menu.
                if (s_selectionTypes.Count == 1 && viewModel.SelectionViewModel != null)
                {
                    // In material selecting mode, right-clicking a part shows the menu for the
                    // part's material. If no view model is found for that material, the part's own
                    // menu is used instead.
                    if (viewModel.SelectionViewModel is PartViewModel && selectingMode.CurrentMode == SelectingModes.Material)
                    {
                        PartViewModel o_Part = viewModel.SelectionViewModel as PartViewModel;
                        IBaseDataModelViewModel vm = viewModel.FindViewModelFor(o_Part.DataModel.Material);
                        if (vm != null)
                        {
                            viewModel.ModelsTreeViewModel.ContextMenu = contextMenuBuilder.BuildContextMenuForSelection(vm, shouldExpandContextMenu);
                        }
                        else
                        {
                            viewModel.ModelsTreeViewModel.ContextMenu = contextMenuBuilder.BuildContextMenuForSelection(viewModel.SelectionViewModel, shouldExpandContextMenu);
                        }
                    }
                    else
                    {
                        viewModel.ModelsTreeViewModel.ContextMenu = contextMenuBuilder.BuildContextMenuForSelection(viewModel.SelectionViewModel, shouldExpandContextMenu);
                    }
                }
                else
                {
                    viewModel.ModelsTreeViewModel.ContextMenu = null;
                }
                return;
            }

            // No clicked items: show the tree's background menu, with localized hotkey text added
            // to its entries by reference.
            ContextMenu contextMenu = viewModel.ModelsTreeViewModel.PaletteBackgroundContextMenu;

            _hotKeyManager.AddLocalizedInputGestureText(ref contextMenu);

            viewModel.ModelsTreeViewModel.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Sets a 3 px border and a new rose-red brush, then animates its color to pure red and
        /// back. One second each way, repeated twice, takes four seconds in all. A fresh brush is
        /// animated, so the saved brush stays untouched for the restore.
        /// </summary>
        public void RunConfigurationLockedAnimation()    // Used by dragging stuff over app - not the mainview.
        {
            if (drawControl == null)
            {
                return;
            }
            this.currentDrawControlBorderBrush = this.drawControl.BorderBrush;
            this.drawControl.BorderThickness = new Thickness(3);

            ColorAnimation colorAnimation = new ColorAnimation();
            colorAnimation.RepeatBehavior = new RepeatBehavior(2);
            colorAnimation.AutoReverse = true;
            colorAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
            colorAnimation.To = Color.FromArgb(255, 255, 0, 0);
            this.drawControl.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 205, 92, 92));

            colorAnimation.Completed += ColorAnimation_Completed;
            this.drawControl.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
        }

        /// <summary>
        /// Clears the drop-target flag and message set by ListViewItemsDrag and puts back the saved
        /// brush. This assumes the draw control's DataContext is a ViewportViewModel.
        /// </summary>
        private void ColorAnimation_Completed(object sender, EventArgs e)
        {
            ((ViewportViewModel)this.drawControl.DataContext).IsActiveDropTarget = false;
            ((ViewportViewModel)this.drawControl.DataContext).DropInfo = string.Empty;
            this.drawControl.BorderBrush = currentDrawControlBorderBrush;
        }

        /// <summary>
        /// Starts a drag of palette items with data keyed by a format string that drop targets
        /// match on.
        /// </summary>
        private void ListViewItemsDrag(object sender, ListViewItemsEventArgs args)
        {
            // Any drag ends video thumbnail playback, even one refused below.
            _videoDecalThumbnailTimer.Stop();
            _vidBaseDataModelViewModel = null;

            // A locked configuration refuses the drag. The first DrawControl in the main window is
            // flagged as a drop target, shown the locked message and flashed; no drag begins.
            if (viewModel.CurrentConfiguration != null && viewModel.CurrentConfiguration.Locked)
            {
                drawControl = Application.Current.MainWindow.GetVisualDescendent<DrawControl>();
                if (drawControl != null)
                {
                    ((ViewportViewModel)this.drawControl.DataContext).IsActiveDropTarget = true;
                    ((ViewportViewModel)this.drawControl.DataContext).DropInfo = ManipulateResource.UiChanger_Current_configuration_is_locked;
                    RunConfigurationLockedAnimation();
                }
                return;
            }

            // The sender doubles as the drag source, so it must be a DependencyObject; an empty
            // selection also returns without dragging.
            DependencyObject draggedItem = sender as DependencyObject;
            if (draggedItem == null || args.Items.Count == 0)
            {
                return;
            }

            ImageSource dragImage = null;
            IDataObject data = new DataObject();
            // Format used for multi-item drags, and kept for a single item whose model matches
            // none of the types below.
            string filterType = "BaseNodeList";

            // Only IBaseDataModelWrapper items are kept, so three selected items with one
            // non-wrapper give a list of two. Each model is then mapped to the document via the
            // animation data provider.
            if (args.Items.Count > 1)
            {
                IList<IBaseDataModel> list = args.Items.OfType<IBaseDataModelWrapper>().Select(
                   (IBaseDataModelWrapper baseNodeWrapper) => baseNodeWrapper.BaseDataModel).ToList();

                list = new List<IBaseDataModel>(list.Select(
                    (n, i) => animationDataProvider.GetMappedDataModelAnimationToDocument(n)));

                data.SetData(filterType, list);
            }
            else
            {
                // A single item is stored under the name of the first interface its model matches,
                // checked in this order. A model matching none stores no data but still supplies
                // its thumbnail as the drag image.
                IBaseDataModelViewModel baseNodeWrapper = args.Items[0] as IBaseDataModelViewModel;

                if (baseNodeWrapper != null)
                {
                    if (baseNodeWrapper.BaseDataModel is IInventoryMaterialDataModel)
                    {
                        filterType = typeof(IInventoryMaterialDataModel).ToString();
                        data.SetData(filterType, animationDataProvider.GetMappedDataModelAnimationToDocument(baseNodeWrapper.BaseDataModel));
                    }
                    else if (baseNodeWrapper.BaseDataModel is ICameraDataModel)
                    {
                        filterType = typeof(ICameraDataModel).ToString();
                        data.SetData(filterType, animationDataProvider.GetMappedDataModelAnimationToDocument(baseNodeWrapper.BaseDataModel));
                    }
                    else if (baseNodeWrapper.BaseDataModel is IBackgroundDataModel)
                    {
                        filterType = typeof(IBackgroundDataModel).ToString();
                        data.SetData(filterType, animationDataProvider.GetMappedDataModelAnimationToDocument(baseNodeWrapper.BaseDataModel));
                    }
                    else if (baseNodeWrapper.BaseDataModel is IBackgroundPlateDataModel)
                    {
                        filterType = typeof(IBackgroundPlateDataModel).ToString();
                        data.SetData(filterType, animationDataProvider.GetMappedDataModelAnimationToDocument(baseNodeWrapper.BaseDataModel));
                    }
                    else if (baseNodeWrapper.BaseDataModel is IForegroundPlateDataModel)
                    {
                        filterType = typeof(IForegroundPlateDataModel).ToString();
                        data.SetData(filterType, animationDataProvider.GetMappedDataModelAnimationToDocument(baseNodeWrapper.BaseDataModel));
                    }
                    else if (baseNodeWrapper.BaseDataModel is IDecalDataModel)
                    {
                        filterType = typeof(IDecalDataModel).ToString();
                        data.SetData(filterType, animationDataProvider.GetMappedDataModelAnimationToDocument(baseNodeWrapper.BaseDataModel));
                    }
                    dragImage = baseNodeWrapper.Thumbnail;
                }
            }
            // Always called once the checks above pass, even if no data was stored, as when the
            // single item is not an IBaseDataModelViewModel.
            DragDropController.Instance.BeginDragDrop(
                    draggedItem,
                    dragImage,
                    data,
                    filterType,
                    DragDropEffects.All);
        }

        /// <summary>
        /// Marks the event handled, then decides playback from the first hovered item alone. It
        /// starts the timer only for a decal view model whose model is a video texture; any other
        /// item, or none, stops it.
        /// </summary>
        private void MouseOverVideoDecal(object sender, ListViewItemsEventArgs e)
        {
            e.Handled = true;

            if (e.Items.Count == 0)
            {
                _videoDecalThumbnailTimer.Stop();
                _vidBaseDataModelViewModel = null;
                return;
            }
            if (e.Items[0] is BaseDataModelViewModel<IDecalDataModel> vm && vm.DataModel is IVideoTextureDataModel)
            {
                _vidBaseDataModelViewModel = vm;
                _videoDecalThumbnailTimer.Start();
                return;
            }
            _videoDecalThumbnailTimer.Stop();
            _vidBaseDataModelViewModel = null;
        }

        /// <summary>
        /// Does nothing when the context has no DataModelThumbnailBuilder.
        /// </summary>
        private void PlayDynamicThumbnail(object sender, EventArgs e)
        {
            _context.Get<DataModelThumbnailBuilder>()?.CreateDynamicThumbnailForVideoTexture(_context, _vidBaseDataModelViewModel);
        }

        /// <summary>
        /// With no selected items, shows the palette's background menu with localized hotkey text.
        /// Otherwise it builds the menu from the document's SelectionViewModel rather than from the
        /// passed items.
        /// </summary>
        private void ManagePaletteContextMenu(PaletteViewModel paletteViewModel, IList selection)
        {
            ContextMenu contextMenu;
            if (selection.Count == 0)
            {
                contextMenu = paletteViewModel.PaletteBackgroundContextMenu;

                _hotKeyManager.AddLocalizedInputGestureText(ref contextMenu);
            }
            else
            {
                contextMenu = contextMenuBuilder.BuildContextMenuForSelection(viewModel.SelectionViewModel);
            }

            paletteViewModel.ContextMenu = contextMenu;
        }

        private void CameraItemRightClick(object sender, ListViewItemsEventArgs args)
        {
            ManagePaletteContextMenu(viewModel.CamerasPaletteViewModel, args.Items);
        }

        private void EnvironmentItemRightClick(object sender, ListViewItemsEventArgs args)
        {
            ManagePaletteContextMenu(viewModel.ScenePaletteViewModel, args.Items);
        }

        private void MaterialItemRightClick(object sender, ListViewItemsEventArgs args)
        {
            ManagePaletteContextMenu(viewModel.MaterialsPaletteViewModel, args.Items);
        }

        /// <summary>
        /// Runs Paste with the sender as the command parameter and a null target, which WPF routes
        /// to the element with keyboard focus.
        /// </summary>
        private void MaterialItemShiftRightClick(object sender, ListViewItemsEventArgs args)
        {
            ApplicationCommands.Paste.Execute(sender, null);
        }

        /// <summary>
        /// Acts only on a single CameraViewModel: it makes it the current camera and then forwards
        /// the double-click.
        /// </summary>
        private void CameraItemDoubleClick(object sender, ListViewItemsEventArgs args)
        {
            if (args.Items.Count != 1)
            {
                return;
            }

            CameraViewModel o_camera = args.Items[0] as CameraViewModel;
            if (o_camera != null)
            {
                viewModel.CurrentCamera = o_camera;
                PaletteItemDoubleClick(sender, args);
            }
        }

        /// <summary>
        /// Accepts a single item, tried first as an environment and then as a backplate. Any other
        /// item type is ignored without forwarding.
        /// </summary>
        private void EnvironmentItemDoubleClick(object sender, ListViewItemsEventArgs args)
        {
            if (args.Items.Count != 1)
            {
                return;
            }

            BackgroundViewModel vm = args.Items[0] as BackgroundViewModel;
            if (vm != null)
            {
                viewModel.CurrentEnvironment = vm;
                PaletteItemDoubleClick(sender, args);
                return;
            }

            BackgroundPlateViewModel plateVm = args.Items[0] as BackgroundPlateViewModel;
            if (plateVm != null)
            {
                viewModel.CurrentBackplate = plateVm;
                PaletteItemDoubleClick(sender, args);
                return;
            }
        }

        /// <summary>
        /// Receives material double-clicks directly, and camera and environment double-clicks after
        /// those handlers have set the current item.
        /// </summary>
        private void PaletteItemDoubleClick(object sender, ListViewItemsEventArgs args)
        {
        }

        #endregion
    }
}
