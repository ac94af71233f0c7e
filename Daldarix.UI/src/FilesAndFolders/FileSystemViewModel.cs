using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.UI.FilesAndFolders
{
    /// <summary>
    /// One view model per path: asking again for a path gives the same view model until it is
    /// removed.
    /// </summary>
    public static class FileSystemViewModel
    {
        private static readonly Dictionary<string, FileViewModel> viewModels = new Dictionary<string, FileViewModel>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The view model of the path, made with the given parent and settings the first time.
        /// </summary>
        public static IFileViewModel Get(string path, FileViewModel parent, IUserSettings settings = null)
        {
            lock (viewModels)
            {
                if (!viewModels.TryGetValue(path, out var viewModel))
                {
                    viewModel = new FileViewModel(path, parent, settings);
                    viewModels[path] = viewModel;
                }
                return viewModel;
            }
        }

        /// <summary>
        /// The view model of the path, made without a parent (a root) the first time.
        /// </summary>
        public static IFileViewModel Get(string path, IUserSettings settings)
        {
            return Get(path, null, settings);
        }

        /// <summary>
        /// Forgets the view model and disposes it; a later Get of its path makes a new one.
        /// </summary>
        public static void Remove(IFileViewModel viewModel)
        {
            if (viewModel == null)
                return;
            lock (viewModels)
            {
                if (viewModels.TryGetValue(viewModel.FullPath, out var known) && ReferenceEquals(known, viewModel))
                {
                    viewModels.Remove(viewModel.FullPath);
                }
            }
            (viewModel as IDisposable)?.Dispose();
        }
    }
}
