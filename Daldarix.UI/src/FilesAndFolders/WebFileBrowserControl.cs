/*
 * A WPF control for browsing remote files that are held as view models. OnApplyTemplate looks up
 * the file list, folder tree pane, search box and resize thumb by name and attaches handlers to
 * them. Double-clicking a single folder sets CurrentFolder to it, and double-clicking a file runs
 * DownloadCommand. Dragging items first asks DownloadCommand to fetch any that are missing
 * locally, then starts a file-drop drag of their local paths. Orientation is recomputed from the
 * control's size after each resize, and changing it clears the tree pane's size along the axis the
 * thumb no longer drives.
 */
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.ListView;
using Daldarix.UI.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Daldarix.UI.FilesAndFolders
{
    public class WebFileBrowserControl : UserControl
    {
        /// <summary>
        /// These template parts stay null until OnApplyTemplate runs, and stay null afterwards if
        /// the template has no element with the looked-up name.
        /// </summary>
        private FileListView fileListView;
        private FrameworkElement folderTreeViewContainer;
        private SearchTextBox searchTextBox;

        /// <summary>
        /// Binds two-way by default, so a bound source receives the folder chosen by double-click
        /// without declaring Mode. It is typed as object, and Refresh acts only when it holds an
        /// IWebFileViewModel.
        /// </summary>
        public static readonly DependencyProperty CurrentFolderProperty = DependencyProperty.Register("CurrentFolder", typeof(object), typeof(WebFileBrowserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public object CurrentFolder
        {
            get { return GetValue(CurrentFolderProperty); }
            set { SetValue(CurrentFolderProperty, value); }
        }

        /// <summary>
        /// Reuses StackPanel's Orientation property but gives it a Horizontal default and a change
        /// callback. CalculateOrientation overwrites it on each size change, so a value set from
        /// outside lasts only until the next resize.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            StackPanel.OrientationProperty.AddOwner(typeof(WebFileBrowserControl),
            new PropertyMetadata(Orientation.Horizontal, OnOrientationPropertyChanged));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WebFileBrowserControl).OnOrientationPropertyChanged(e);
        }

        public static readonly DependencyProperty ShowTreeProperty = DependencyProperty.Register("ShowTree", typeof(bool), typeof(WebFileBrowserControl), new PropertyMetadata(false));
        public bool ShowTree
        {
            get { return (bool)GetValue(ShowTreeProperty); }
            set { SetValue(ShowTreeProperty, value); }
        }

        public static readonly DependencyProperty TreeWidthProperty = DependencyProperty.Register("TreeWidth", typeof(double), typeof(WebFileBrowserControl), new PropertyMetadata(80.0));

        public double TreeWidth
        {
            get { return (double)GetValue(TreeWidthProperty); }
            set { SetValue(TreeWidthProperty, value); }
        }

        /// <summary>
        /// Defaults to WebLibraryCommands.DownloadWebFiles. The drag path accepts any ICommand
        /// here, while the double-click path uses it only when it is a RoutedUICommand.
        /// </summary>
        public static readonly DependencyProperty DownloadCommandProperty = DependencyProperty.Register("DownloadCommand", typeof(ICommand), typeof(WebFileBrowserControl), new UIPropertyMetadata(WebLibraryCommands.DownloadWebFiles));
        public ICommand DownloadCommand
        {
            get { return (ICommand)GetValue(DownloadCommandProperty); }
            set { SetValue(DownloadCommandProperty, value); }
        }

        static WebFileBrowserControl()
        {
            // Makes the control use a theme style keyed on this type, and that style's template
            // supplies the named parts looked up in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WebFileBrowserControl), new FrameworkPropertyMetadata(typeof(WebFileBrowserControl)));
        }

        /// <summary>
        /// Subclasses can override this to change what the Refresh command does. When CurrentFolder
        /// is not an IWebFileViewModel, nothing happens.
        /// </summary>
        protected virtual void Refresh()
        {
            IWebFileViewModel webFileViewModel = CurrentFolder as IWebFileViewModel;
            webFileViewModel?.Refresh();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // These are added before any template is applied, so the Refresh binding and the
            // routed list-view drag and double-click handlers are in place from initialization.
            this.CommandBindings.Add(new CommandBinding(FileBrowserCommands.Refresh, (s, args) => { Refresh(); }));
            this.AddHandler(ExtendedListView.ListViewItemsDragEvent, new ListViewItemsEventHandler(ListViewItemsDrag));
            this.AddHandler(ExtendedListView.ListViewItemDoubleClickEvent, new ListViewItemsEventHandler(ListViewItemsDoubleClick));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Propagate Namescope
            if (this.Template.FindName("PART_ContextMenu", this) is ContextMenu contextMenu) NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));

            fileListView = this.Template.FindName("PART_ListView", this) as FileListView;
            if (fileListView != null)
            {
                // The list accepts drops, but ListViewDragEnter sets the effect to None, so the
                // drop cursor signals that dropping is refused.
                fileListView.MultipleRightClick = true;
                fileListView.AllowDrop = true;
                fileListView.DragEnter += ListViewDragEnter;
                fileListView.DragLeave += ListViewDragLeave;
                fileListView.Drop += ListViewDrop;
            }

            folderTreeViewContainer = this.Template.FindName("folderTreeViewContainer", this) as FrameworkElement;
            searchTextBox = this.Template.FindName("PART_SearchTextBox", this) as SearchTextBox;
            Thumb resizeThumb = this.Template.FindName("resizeThumb", this) as Thumb;
            if (resizeThumb != null)
                resizeThumb.DragDelta += ResizeThumbDragDelta;

            // The direct call covers the size the control already has, because SizeChanged fires
            // only on later changes.
            this.SizeChanged += (s, e) => { CalculateOrientation(); };
            CalculateOrientation();
        }

        private void CalculateOrientation()
        {
            // The layout is Horizontal when the width-to-height ratio exceeds 0.85 or the width
            // exceeds 500. For example, 400 by 600 gives a ratio of 0.67 with a narrow width, so
            // the layout is Vertical. A zero height with a positive width gives an infinite ratio,
            // so the layout is Horizontal.
            bool isPortrait = this.ActualWidth / this.ActualHeight > 0.85 || this.ActualWidth > 500;
            Orientation = isPortrait ? Orientation.Horizontal : Orientation.Vertical;
        }

        private void ListViewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
        }

        private void ListViewDrop(object sender, DragEventArgs e)
        {
        }

        private void ListViewDragLeave(object sender, DragEventArgs e)
        {
        }

        private void ListViewItemsDrag(object sender, ListViewItemsEventArgs e)
        {
            try
            {
                // Cast throws if any dragged item is not an IWebFileViewModel; the catch below
                // writes the exception to Trace, and no drag starts.
                var files = e.Items.Cast<IWebFileViewModel>().ToList();

                if (!files.Any())
                    return;

                //Sets thumb image
                var imageSrc = files[0].ThumbnailIsReady ? files[0].Thumbnail : files[0].ThumbnailDummy;

                // Missing files are passed to the bound DownloadCommand. The drag starts only once
                // every local path exists.
                if (files.Any(f => !File.Exists(f.FullLocalPath)) && DownloadCommand != null && DownloadCommand.CanExecute(files))
                {
                    // The whole list is passed, not only the missing files. Existence is checked
                    // again afterwards, so a download that finishes during Execute lets this same
                    // drag continue, while any file still missing ends it.
                    DownloadCommand.Execute(files);
                }

                if (files.Any(f => !File.Exists(f.FullLocalPath)))
                    return;

                // Local paths travel as a FileDrop, so drop targets receive actual files; the
                // first item's thumbnail is used as the drag image.
                var fileList = files.Select(x => x.FullLocalPath).ToArray();
                DataObject ddata = new DataObject(DataFormats.FileDrop, fileList);

                DragDropController.Instance.BeginDragDrop(this, imageSrc, ddata, DataFormats.FileDrop, DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Link);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        private void ListViewItemsDoubleClick(object sender, ListViewItemsEventArgs e)
        {
            // This relies on PART_ListView having been found in the template.
            if (fileListView.SelectedFiles == null || fileListView.SelectedFiles.Count == 0)
                return;

            // Only a lone selected folder navigates. Several folders, or folders mixed with files,
            // fall through to the file handling below.
            if (fileListView.SelectedFiles.Count == 1 && fileListView.SelectedFiles[0].IsAFolder)
            {
                CurrentFolder = fileListView.SelectedFiles[0];
                return;
            }

            var selectedFiles = GetSelectedFiles();

            // Folders are filtered out first, so a selection of one file and one folder still
            // counts as one file and downloads it. Passing this as the target lets command
            // bindings be found starting from this control.
            if (selectedFiles != null && selectedFiles.Count == 1 && DownloadCommand is RoutedUICommand)
            {
                var command = (RoutedUICommand)DownloadCommand;
                if (command.CanExecute(selectedFiles, null))
                {
                    command.Execute(selectedFiles, this);
                }
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when nothing is selected. The cast assumes every
        /// item with IsAFile set is an IFileViewModel.
        /// </summary>
        private List<IFileViewModel> GetSelectedFiles()
        {
            List<IFileViewModel> viewModels = new List<IFileViewModel>();

            if (fileListView.SelectedFiles == null)
                return viewModels;

            viewModels = fileListView.SelectedFiles.Where(x => x.IsAFile).Select(x => (IFileViewModel)x).ToList();
            return viewModels;
        }

        private void ResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            double newSize;
            if (Orientation == Orientation.Horizontal)
            {
                // The width follows the thumb and is clamped between the pane's MinWidth and the
                // control's width. For example, width 200 with change +50 inside a 220-wide
                // control gives 220. Max is applied last, so MinWidth wins if it exceeds
                // ActualWidth.
                newSize = folderTreeViewContainer.Width + e.HorizontalChange;
                newSize = Math.Max(Math.Min(newSize, ActualWidth), folderTreeViewContainer.MinWidth);
                folderTreeViewContainer.Width = newSize;
            }
            else
            {
                newSize = folderTreeViewContainer.Height + e.VerticalChange;
                newSize = Math.Max(Math.Min(newSize, ActualHeight), folderTreeViewContainer.MinHeight);
                folderTreeViewContainer.Height = newSize;
            }
        }

        private void HandleFind(object sender, ExecutedRoutedEventArgs e)
        {
            Keyboard.Focus(searchTextBox);
        }

        private void OnOrientationPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The null checks cover an Orientation change made before the template has been
            // applied.
            if ((Orientation)e.NewValue == Orientation.Horizontal)
            {
                if (folderTreeViewContainer != null)
                {
                    folderTreeViewContainer.ClearValue(HeightProperty);
                }
            }
            else
            {
                if (folderTreeViewContainer != null)
                {
                    folderTreeViewContainer.ClearValue(WidthProperty);
                }
            }
        }
    }
}
