using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.UI.FilesAndFolders;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    /// <summary>
    /// Browser of a library on the local file system: the files of the current folder, filtered
    /// by the library's file types and the search text, with a back/forward history.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class FileBrowserViewModel : BaseLibraryBrowserViewModel
    {
        private IList<string> recents = new ObservableCollection<string>();
        private int recentIndex = -1;
        private IEnumerable<string> allowedFileTypes;
        private RelayCommand navigateBackCommand;
        private RelayCommand navigateForwardCommand;
        private RelayCommand navigateUpCommand;
        private RelayCommand sortOrderCommand;
        private RelayCommand sortPropertyCommand;
        private RelayCommand viewModeCommand;
        private RelayCommand expandTreeViewCommand;
        private RelayCommand collapseTreeViewCommand;

        public FileBrowserViewModel(IUserSettings userSettings, LibraryType libraryType)
            : base(userSettings, libraryType)
        {
        }

        /// <summary>
        /// The extensions, with their dot, of the files the library shows; null shows every file.
        /// </summary>
        public IEnumerable<string> AllowedFileTypes
        {
            get { return allowedFileTypes; }
            set
            {
                allowedFileTypes = value;
                RaiseThisPropertyChanged();
                UpdateFilter();
            }
        }

        public override IList<string> Recents
        {
            get { return recents; }
            protected set
            {
                recents = value;
                RaiseThisPropertyChanged();
            }
        }

        public override int RecentIndex
        {
            get { return recentIndex; }
            protected set
            {
                recentIndex = value;
                RaiseThisPropertyChanged();
            }
        }

        public override ICommand NavigateBackCommand =>
            navigateBackCommand ?? (navigateBackCommand = new RelayCommand(param => NavigateBack(), param => CanNavigateBack));

        public override ICommand NavigateForwardCommand =>
            navigateForwardCommand ?? (navigateForwardCommand = new RelayCommand(param => NavigateForward(), param => CanNavigateForward));

        public override ICommand NavigateUpCommand =>
            navigateUpCommand ?? (navigateUpCommand = new RelayCommand(param => NavigateUp(), param => CanNavigateUp));

        public override ICommand SortOrderCommand =>
            sortOrderCommand ?? (sortOrderCommand = new RelayCommand(SortOrderCommandHandler));

        public override ICommand SortPropertyCommand =>
            sortPropertyCommand ?? (sortPropertyCommand = new RelayCommand(SortPropertyCommandHandler));

        public override ICommand ViewModeCommand =>
            viewModeCommand ?? (viewModeCommand = new RelayCommand(param => ViewMode = (ViewModes)param));

        public override ICommand ExpandTreeViewCommand =>
            expandTreeViewCommand ?? (expandTreeViewCommand = new RelayCommand(param => IsFolderTreeViewVisible = true));

        public override ICommand CollapseTreeViewCommand =>
            collapseTreeViewCommand ?? (collapseTreeViewCommand = new RelayCommand(param => IsFolderTreeViewVisible = false));

        /// <summary>
        /// Starts the browser in the folder with a fresh history.
        /// </summary>
        public void SetInitialFolder(string folder)
        {
            Recents.Clear();
            RecentIndex = -1;
            NavigateTo(folder);
        }

        /// <summary>
        /// Shows the folder and records it in the history, dropping the folders ahead of the
        /// current one.
        /// </summary>
        public override void NavigateTo(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            while (Recents.Count > RecentIndex + 1)
            {
                Recents.RemoveAt(Recents.Count - 1);
            }

            if (Recents.LastOrDefault() != folder)
            {
                Recents.Add(folder);
                RecentIndex++;
            }

            ShowFolder(Recents[RecentIndex]);
        }

        protected override void NavigateBack()
        {
            if (RecentIndex <= 0)
            {
                return;
            }
            ShowFolder(Recents[--RecentIndex]);
        }

        protected override void NavigateForward()
        {
            if (RecentIndex >= Recents.Count - 1)
            {
                return;
            }
            ShowFolder(Recents[++RecentIndex]);
        }

        protected override void NavigateUp()
        {
            var parent = Directory.GetParent(CurrentFolder);
            if (parent != null)
            {
                NavigateTo(parent.FullName);
            }
        }

        /// <summary>
        /// Shows the files of the current folder, or of the whole folder tree while a search text
        /// is given, that pass the library's file types.
        /// </summary>
        protected override void UpdateFilter()
        {
            if (FileViewModel == null)
            {
                return;
            }

            FilesCollectionView = CollectionViewSource.GetDefaultView(string.IsNullOrEmpty(SearchString) ? FileViewModel.Children : FileViewModel.ChildrenTree);
            FilesCollectionView.Filter = IsShown;
        }

        private bool IsShown(object item)
        {
            if (!FileIsNotHidden(item))
            {
                return false;
            }

            var file = (IFileViewModel)item;
            if (file.IsAFolder)
            {
                return ShowDirectories;
            }

            if (allowedFileTypes != null && !allowedFileTypes.Contains(file.Extension, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            return string.IsNullOrEmpty(SearchString) || file.Label.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void ShowFolder(string folder)
        {
            SetCurrentFolder(folder);
            SetParentFolder(Directory.GetParent(folder)?.FullName);
            FileViewModel = FileSystemViewModel.Get(folder, UserSettings);
            UpdateFilter();

            RaisePropertyChanged(nameof(CurrentFolder));
            RaisePropertyChanged(nameof(CanNavigateBack));
            RaisePropertyChanged(nameof(CanNavigateForward));
            RaisePropertyChanged(nameof(CanNavigateUp));
        }
    }
}
