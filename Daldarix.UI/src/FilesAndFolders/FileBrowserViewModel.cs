/*
 * Browses folders with a history. Recents lists visited folders, and RecentIndex marks the current
 * one, with later entries forming the forward history. NavigateTo truncates the forward part and
 * appends; back and forward only move the index. Every move ends in ShowFolder, which loads the
 * folder's view model, sets the current and parent folder, clears the selection and rebuilds the
 * collection view through UpdateFilter, where IsShown decides per item. A change of RootFolders
 * clears the history and starts again at the first root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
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

namespace Daldarix.UI.FilesAndFolders
{
    /// <summary>
    /// Browses the folders below the library's root folders on disk: the current folder's files
    /// of the allowed types, filtered by the search text, with a back/forward history.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class FileBrowserViewModel : BaseLibraryBrowserViewModel
    {
        /// <summary>
        /// Visited folders in order; entries after RecentIndex are the forward history.
        /// </summary>
        private IList<string> recents = new ObservableCollection<string>();
        /// <summary>
        /// -1 means an empty history; otherwise it indexes the current folder in recents.
        /// </summary>
        private int recentIndex = -1;
        private IEnumerable<string> allowedFileTypes;
        private ICommand navigateBackCommand;
        private ICommand navigateForwardCommand;
        private ICommand navigateUpCommand;
        private ICommand viewModeCommand;
        private ICommand collapseTreeViewCommand;
        private ICommand expandTreeViewCommand;
        private ICommand sortPropertyCommand;
        private ICommand sortOrderCommand;

        public FileBrowserViewModel(IUserSettings userSettings, LibraryType libraryType)
            : base(userSettings, libraryType)
        {
            // New root folders start the browser over at the first of them.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(RootFolders))
                {
                    ResetToFirstRoot();
                }
            };
        }

        /// <summary>
        /// The file extensions shown (".ext"); folders are always shown. Null shows every file.
        /// </summary>
        public IEnumerable<string> AllowedFileTypes
        {
            get { return allowedFileTypes; }
            set
            {
                allowedFileTypes = value;
                RaiseThisPropertyChanged();
                // Rebuilding the view applies the new list at once. An empty list hides every
                // file, while null shows all.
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
                // The back and forward availability depends on the index, so both are announced on
                // every move.
                RaisePropertyChanged(nameof(CanNavigateBack));
                RaisePropertyChanged(nameof(CanNavigateForward));
            }
        }

        public override ICommand NavigateBackCommand
        {
            // Each command is created on first read and cached, so bindings always get the same
            // instance.
            get { return navigateBackCommand ?? (navigateBackCommand = new RelayCommand(param => NavigateBack(), param => CanNavigateBack)); }
        }

        public override ICommand NavigateForwardCommand
        {
            get { return navigateForwardCommand ?? (navigateForwardCommand = new RelayCommand(param => NavigateForward(), param => CanNavigateForward)); }
        }

        public override ICommand NavigateUpCommand
        {
            get { return navigateUpCommand ?? (navigateUpCommand = new RelayCommand(param => NavigateUp(), param => CanNavigateUp)); }
        }

        public override ICommand ViewModeCommand
        {
            // The parameter must be a ViewModes value; anything else throws on the cast.
            get { return viewModeCommand ?? (viewModeCommand = new RelayCommand(param => ViewMode = (ViewModes)param)); }
        }

        public override ICommand CollapseTreeViewCommand
        {
            get { return collapseTreeViewCommand ?? (collapseTreeViewCommand = new RelayCommand(param => IsFolderTreeViewVisible = false)); }
        }

        public override ICommand ExpandTreeViewCommand
        {
            get { return expandTreeViewCommand ?? (expandTreeViewCommand = new RelayCommand(param => IsFolderTreeViewVisible = true)); }
        }

        public override ICommand SortPropertyCommand
        {
            get { return sortPropertyCommand ?? (sortPropertyCommand = new RelayCommand(SortPropertyCommandHandler)); }
        }

        public override ICommand SortOrderCommand
        {
            get { return sortOrderCommand ?? (sortOrderCommand = new RelayCommand(SortOrderCommandHandler)); }
        }

        /// <summary>
        /// Goes to the folder, dropping the forward history; the same folder twice in a row is
        /// recorded once.
        /// </summary>
        public override void NavigateTo(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            // Drops the forward history. With [A,B,C] at index 0, going to D removes C and B, then
            // appends D, giving [A,D] at index 1.
            while (Recents.Count > RecentIndex + 1)
            {
                Recents.RemoveAt(Recents.Count - 1);
            }

            // Only the current folder can be last here, so repeating it adds nothing; an empty
            // history yields null and always appends.
            if (Recents.LastOrDefault() != folder)
            {
                Recents.Add(folder);
                RecentIndex++;
            }

            // Runs even when nothing was appended, so navigating to the current folder reloads it.
            ShowFolder(Recents[RecentIndex]);
        }

        protected override void NavigateBack()
        {
            if (!CanNavigateBack)
            {
                return;
            }

            // The index changes first, raising its notifications, then the folder at the new index
            // is shown.
            ShowFolder(Recents[--RecentIndex]);
        }

        protected override void NavigateForward()
        {
            if (!CanNavigateForward)
            {
                return;
            }

            ShowFolder(Recents[++RecentIndex]);
        }

        protected override void NavigateUp()
        {
            if (!CanNavigateUp)
            {
                return;
            }

            // Trimming makes "C:\Lib\Sub\" lead to "C:\Lib" instead of "C:\Lib\Sub". Going up is a
            // new history entry and drops the forward history.
            NavigateTo(Path.GetDirectoryName(CurrentFolder.TrimEnd(Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Without search text the current folder's own files are listed; with it, every file
        /// below the folder whose label holds the text.
        /// </summary>
        protected override void UpdateFilter()
        {
            // Before any folder has been shown there is nothing to list.
            if (FileViewModel == null)
            {
                return;
            }

            // Without search text only the folder's direct entries are used; with it, the whole
            // tree below the folder.
            var files = string.IsNullOrEmpty(SearchString) ? FileViewModel.Children : FileViewModel.ChildrenTree;
            var previous = FilesCollectionView;
            // A new view replaces the old one on every call instead of refreshing it.
            var view = new ListCollectionView(files) { Filter = IsShown };
            FilesCollectionView = view;
            if (previous != null)
            {
                // Copying the sort descriptions keeps the user's sort across navigation and search
                // changes.
                foreach (var sortDescription in previous.SortDescriptions)
                {
                    view.SortDescriptions.Add(sortDescription);
                }
            }
            else
            {
                // Storing the order again sorts the first view as the settings ask.
                SortOrder = SortOrder;
            }
        }

        /// <summary>
        /// Hidden items are rejected first. Folders show only without search. Files must match an
        /// allowed extension, ignoring case, and contain the search text in their label, ignoring
        /// case.
        /// </summary>
        private bool IsShown(object item)
        {
            if (!FileIsNotHidden(item))
            {
                return false;
            }

            var file = (IFileViewModel)item;
            if (file.IsAFolder)
            {
                // Folders are hidden while searching, since the search lists files from the whole
                // tree.
                return ShowDirectories && string.IsNullOrEmpty(SearchString);
            }

            // The comparison ignores case, so ".PNG" matches ".png".
            if (allowedFileTypes != null && !allowedFileTypes.Any(type => string.Equals(type, file.Extension, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            return string.IsNullOrEmpty(SearchString) || file.Label.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void ShowFolder(string folder)
        {
            // FileViewModel is replaced first because UpdateFilter below reads it.
            FileViewModel = FileSystemViewModel.Get(folder, UserSettings);
            SetCurrentFolder(folder);
            // The same trimming as NavigateUp, so a trailing separator does not make the folder
            // its own parent.
            SetParentFolder(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
            // The old selection refers to items of the previous folder.
            SelectedFiles = null;
            RaisePropertyChanged(nameof(CurrentFolder));
            RaisePropertyChanged(nameof(CanNavigateUp));
            UpdateFilter();
        }

        /// <summary>
        /// RecentIndex -1 makes NavigateTo's truncation keep an empty list, so the first root
        /// becomes entry 0. Without roots, the history stays empty and FileViewModel is left as it
        /// was.
        /// </summary>
        private void ResetToFirstRoot()
        {
            Recents.Clear();
            RecentIndex = -1;
            var root = RootFolders?.FirstOrDefault();
            if (root != null)
            {
                NavigateTo(root.FullPath);
            }
        }
    }
}
