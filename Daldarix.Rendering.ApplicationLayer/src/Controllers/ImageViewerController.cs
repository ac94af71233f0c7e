/*
 * Drives an image viewer control. It loads the file list into a view model, steps the current file
 * back and forth through that list, scales the zoom, and passes dropped files to a drag-drop
 * handler. The constructor wires the view's preview drag events, DPI and size updates, and command
 * bindings to this controller. All navigation works on two view-model values, the current Filename
 * and the ordered Filenames list. The Open methods set both values. The Previous and Next handlers
 * move Filename to a neighbouring entry in the list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.UI;
using Daldarix.UI.Commands;
using Daldarix.Rendering.ApplicationLayer.DragDrop;

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
	public class ImageViewerController
	{
		private readonly ImageViewerControl view;
		private readonly ImageViewerViewModel viewModel;
		private readonly SimpleImageDragDropHandler dragDropHandler;

		public ImageViewerController(ImageViewerControl view, ImageViewerViewModel viewModel,
			SimpleImageDragDropHandler dragDropHandler)
		{
			this.view = view;
			this.viewModel = viewModel;
			this.dragDropHandler = dragDropHandler;

			view.AllowDrop = true;
			view.DataContext = viewModel;
			view.PreviewDragEnter += ImageViewerControlDragEnter;
			view.PreviewDragOver += ImageViewerControlDragOver;
			view.PreviewDrop += ImageViewerControlDrop;
			view.DpiChanged += (s, newDpi) => viewModel.Dpi = newDpi;
			view.SizeChanged += (s, e) => viewModel.Size = e.NewSize;

			SetupBindings();
		}

		/// <summary>
		/// Filename is set before the folder is read. For a root-only path with no directory name,
		/// the method returns early and leaves Filenames unchanged.
		/// </summary>
		public void OpenFileAndFolder(string filename)
		{
			var imageFilename = Path.GetFullPath(filename);
			viewModel.Filename = imageFilename;

			var allFilesInFolder = new List<string>();

			var rootDir = Path.GetDirectoryName(imageFilename);
		
			if (string.IsNullOrEmpty(rootDir))
			{
				return;
			}

			try
			{
				// Keeps only files that are not hidden and that the drag-drop handler accepts. A
				// missing directory leaves the list empty. Other I/O errors propagate to the
				// caller.
				var filesInFolder = Directory.GetFiles(rootDir).Where(file => ((File.GetAttributes(file) & FileAttributes.Hidden) != FileAttributes.Hidden) && IsImageFile(file));
				allFilesInFolder.AddRange(filesInFolder);
			}
			catch (DirectoryNotFoundException)
			{
			}
			viewModel.Filenames = new ObservableCollection<string>(allFilesInFolder);
		}

		public void OpenListOfFiles(IEnumerable<string> fileList)
		{
			// imageFiles is a lazy query, so it is filtered and turned into full paths once for
			// FirstOrDefault and again for the collection. An input with no image files throws.
			var imageFiles = fileList.Where(IsImageFile).Select(Path.GetFullPath);

			var firstFile = imageFiles.FirstOrDefault();

			if (firstFile == null)
			{
				throw new Exception();
			}

			viewModel.Filename = firstFile;
			viewModel.Filenames = new ObservableCollection<string>(imageFiles);

		}

		/// <summary>
		/// A one-entry list makes both Previous and Next unavailable.
		/// </summary>
		public void OpenIndividualFile(string filename)
		{
			var imageFilename = Path.GetFullPath(filename);
			var allImagesInFolder = new List<string> { imageFilename };

			viewModel.Filename = imageFilename;
			viewModel.Filenames = new ObservableCollection<string>(allImagesInFolder);
		}

		void SetupBindings()
		{
			view.CommandBindings.Add(new CommandBinding(ImageViewerCommands.PreviousImage, HandlePreviousImage, QueryPreviousImage));
			view.CommandBindings.Add(new CommandBinding(ImageViewerCommands.NextImage, HandleNextImage, QueryNextImage));
			view.CommandBindings.Add(new CommandBinding(ImageViewerCommands.ZoomIn, HandleZoomIn));
			view.CommandBindings.Add(new CommandBinding(ImageViewerCommands.ZoomOut, HandleZoomOut));
		}

		void QueryPreviousImage(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			// Enabled only when the current file is in the list past index 0. The handlers below
			// recheck the bounds, because a command can be executed without this query being
			// consulted.
			e.CanExecute = viewModel.Filenames.Contains(viewModel.Filename) && viewModel.Filenames.IndexOf(viewModel.Filename) > 0;
		}

		void HandlePreviousImage(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;

			if (!viewModel.Filenames.Contains(viewModel.Filename))
				return;

			var idx = viewModel.Filenames.IndexOf(viewModel.Filename);
			if (idx == 0)
				return;

			viewModel.Filename = viewModel.Filenames[idx - 1];
		}

		void QueryNextImage(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			// With 3 files and the current one at index 2, 2 < 2 is false, so Next is disabled.
			e.CanExecute = viewModel.Filenames.Contains(viewModel.Filename) && viewModel.Filenames.IndexOf(viewModel.Filename) < viewModel.Filenames.Count-1;
		}

		void HandleNextImage(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;

			if (!viewModel.Filenames.Contains(viewModel.Filename))
				return;

			var idx = viewModel.Filenames.IndexOf(viewModel.Filename);
			if (idx >= viewModel.Filenames.Count - 1)
				return;

			viewModel.Filename = viewModel.Filenames[idx + 1];
		}

		void HandleZoomIn(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;

			// Zoom steps are multiplicative, so 1.0 goes to 2.0 and then to 4.0, and a Zoom Out
			// restores the previous level.
			viewModel.Zoom *= 2.0;
		}

		void HandleZoomOut(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;

			viewModel.Zoom *= 0.5;
		}

		bool IsImageFile(string filename)
		{
			return dragDropHandler.CanHandleFile(filename);

		}

		/// <summary>
		/// A single file is checked with CanHandleFile and several files with CanHandleFiles.
		/// Rejections set Effects to None but leave the event unhandled. Only accepted drops start
		/// the handler's drag, and their result becomes the effect.
		/// </summary>
		void ImageViewerControlDragEnter(object sender, DragEventArgs e)
		{
			var data = e.Data;
			if (!data.GetDataPresent(DataFormats.FileDrop))
			{
				return;
			}

			var fileNames = data.GetData(DataFormats.FileDrop, true) as string[];
			if (fileNames == null || fileNames.Length == 0)
			{
				return;
			}

			if (fileNames.Length == 1)
			{
				var fileName = fileNames[0];
				if (!dragDropHandler.CanHandleFile(fileName))
				{
					e.Effects = DragDropEffects.None;
					return;
				}
			}
			else if (!dragDropHandler.CanHandleFiles(fileNames))
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			e.Effects = dragDropHandler != null ? dragDropHandler.BeginDrag(data) : DragDropEffects.None;
			e.Handled = true;
		}

		void ImageViewerControlDragOver(object sender, DragEventArgs e)
		{
			if (dragDropHandler != null)
			{
				e.Effects = dragDropHandler.UpdateDrag();
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}

		/// <summary>
		/// The drop is completed by the handler, using the drag it began in
		/// ImageViewerControlDragEnter.
		/// </summary>
		void ImageViewerControlDrop(object sender, DragEventArgs e)
		{
			dragDropHandler.ExecuteDrop();
			e.Handled = true;
		}
	}
}
