/*
 * Backs a searchable tree of part nodes. The Items collection is wrapped in a new
 * CollectionViewSource, and the view reads its ListCollectionView through ItemsSource. Setting
 * SearchString calls UpdateFilter. With text, SearchFilter is added to the internal AND filter,
 * and ModelsTreeSearchFilter marks matches across a subtree and expands their ancestors instead of
 * hiding items. Clearing the text restores an accept-all filter and expands only the paths to
 * SelectedItems.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Controls;

    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces.System;

    using Daldarix.Presentation.BasicControls.ListView;

    using System.Collections.Specialized;
    using System.Reflection;

    using System.Collections.ObjectModel;

    [Obfuscation(Exclude = true)]
    public partial class NodeTreeViewModel : BaseViewModel
    {
        bool _showall;

        /// <summary>
        /// Combines filters with AND; UpdateFilter adds the search predicate only if it is not
        /// already present, so repeated keystrokes don't add it twice.
        /// </summary>
        readonly MultiFilter internalFilter = new MultiAndFilter();
        Predicate<object> searchFilter;
        INotifyCollectionChanged items;

        public NodeTreeViewModel(IFeatureSettings featureSettings)
        {
            FeatureSettings = featureSettings;
            // Assigning a collection here means ViewSource is set from construction on, which
            // ItemsSource needs since it dereferences ViewSource unchecked.
            this.Items = new ObservableCollection<object>();
        }

        public IFeatureSettings FeatureSettings { get; }

        public bool Showall
        {
            get { return _showall; }
            set
            {
                _showall = value;
                RaiseThisPropertyChanged("Showall");
            }
        }

        public CollectionViewSource ViewSource { get; private set; }

        public Predicate<object> SearchFilter
        {
            get { return searchFilter; }
            set
            {
                searchFilter = value;
                UpdateFilter();
            }
        }

       public INotifyCollectionChanged Items
        {
            get { return items; }
            // Moves the CollectionChanged subscription to the new collection so only the current
            // one raises HasItems, then builds a new view source. Assigning null gives a view
            // source with no source, and ItemsSource then returns null.
            set
            {
                if (items != null)
                {
                    items.CollectionChanged -= ItemsCollectionChanged;
                }
                items = value;
                if (items != null)
                {
                    items.CollectionChanged += ItemsCollectionChanged;
                }
                ViewSource = new CollectionViewSource { Source = items };
                RaisePropertyChanged("ViewSource");
                RaisePropertyChanged("ItemsSource");
                RaisePropertyChanged("FirstItem");
                RaisePropertyChanged("HasItems");
            }
        }

        void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("HasItems");
        }

        /// <summary>
        /// The cast holds for list sources such as the ObservableCollection from the constructor,
        /// for which WPF builds a ListCollectionView.
        /// </summary>
        public ListCollectionView ItemsSource
        {

            get { return (ListCollectionView)ViewSource.View; }
        }

        /// <summary>
        /// Reads through the view, so it gives the first item in filtered, sorted order, or null
        /// when the view is empty or absent.
        /// </summary>
        public Object FirstItem
        {
            get
            {
                if (ViewSource != null)
                {
                    if (ItemsSource?.Count > 0)
                    {
                        return ItemsSource.GetItemAt(0);
                    }
                }

                return null;

            }
        }

        /// <summary>
        /// Only replacing the list through the setter raises HasSelectedItems; adding to the
        /// current list in place raises nothing.
        /// </summary>
        IList selectedItems = new System.Collections.ArrayList();
        public IList SelectedItems
        {
            get { return selectedItems; }
            set
            {
                selectedItems = value;
                RaiseThisPropertyChanged("SelectedItems");
                RaisePropertyChanged("HasSelectedItems");
            }
        }

        /// <summary>
        /// Counts the underlying collection, not the view, so filtered-out items still count; a
        /// collection that is not an ICollection gives false.
        /// </summary>
        public bool HasItems
        {
            get { return ViewSource != null && ItemsSource != null && this.items != null && (Items as ICollection)?.Count > 0; }
        }

        public bool HasSelectedItems
        {
            get { return this.selectedItems != null && this.selectedItems.Count > 0; }
        }

        bool startSearch;
        /// <summary>
        /// Turning search off clears SearchString, which runs UpdateFilter's reset path.
        /// </summary>
        public bool StartSearch
        {
            get { return startSearch; }
            set
            {
                startSearch = value;
                if (startSearch == false)
                {
                    SearchString = string.Empty;
                }
                RaiseThisPropertyChanged("StartSearch");
            }
        }

        bool showSearchBox;
        public bool ShowSearchBox
        {
            get { return showSearchBox; }
            set
            {
                showSearchBox = value;
                RaiseThisPropertyChanged("ShowSearchBox");
            }
        }

        string searchString;
        public string SearchString
        {
            get { return searchString; }
            set
            {
                searchString = value;
                RaiseThisPropertyChanged("SearchString");
                // UpdateFilter runs before EmptySearchResults is raised, so bindings read it after
                // the filter step for the new text.
                UpdateFilter();
                RaisePropertyChanged("EmptySearchResults");
            }
        }

        /// <summary>
        /// With text, adds the predicate and refreshes. Without text, removes it, sets an
        /// accept-all filter on the view and walks each top-level IPartParentViewModel to reset
        /// matches and expansion; returns early when there is no view.
        /// </summary>
        void UpdateFilter()
        {
            if (!string.IsNullOrEmpty(searchString))
            {
                if (!this.internalFilter.Filters.Contains(searchFilter))
                {
                    internalFilter.Filters.Add(searchFilter);
                }
                RefreshFilter();
            }
            else
            {
                internalFilter.Filters.Remove(searchFilter);
                if (ItemsSource == null)
                    return;
                ItemsSource.Filter = (o) => { return true; };
                foreach (var treeItem in ItemsSource)
                {
                    IPartParentViewModel topItemModel = treeItem as IPartParentViewModel;
                    if (topItemModel != null)
                        ReloadandExpandToSelections(topItemModel, new Stack<IPartParentViewModel>());
                }
            }
        }

        /// <summary>
        /// Checking top-level items is enough because ApplyCriteria also sets IsMatch on every
        /// ancestor of a match. Gives false when the text is empty or the view is empty.
        /// </summary>
        public bool EmptySearchResults
        {
            get
            {
                if (!string.IsNullOrEmpty(searchString))
                {
                    if (ItemsSource.Count > 0)
                    {
                        foreach (var nodeModel in ItemsSource)
                        {
                            IPartParentViewModel nodeExistsModel = nodeModel as IPartParentViewModel;
                            if (nodeExistsModel != null && nodeExistsModel.IsMatch)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Accepts every item; the call exists for its side effect of marking matches in the item's
        /// subtree.
        /// </summary>
        public bool ModelsTreeSearchFilter(object obj)
        {
            IPartParentViewModel itemModel = obj as IPartParentViewModel;
            ApplyCriteria(itemModel, new Stack<IPartParentViewModel>());
            return true;
        }

        /// <summary>
        /// Pre-order walk with the path from the root on the stack. A failing node is first set to
        /// unmatched, but a matching descendant later sets it back. For example, searching "bolt"
        /// in Assembly &gt; Frame &gt; Bolt M4 leaves all three matched, with Assembly and Frame
        /// expanded. Push and Pop around the children keep the stack equal to the current node's
        /// ancestors.
        /// </summary>
        private void ApplyCriteria(IPartParentViewModel itemModel, Stack<IPartParentViewModel> ancestors)
        {
            if (IsSearchCriteriaMatched(itemModel))
            {
                itemModel.IsMatch = true;
                foreach (IPartParentViewModel ancestor in ancestors)
                {
                    ancestor.IsMatch = true;
                    ancestor.IsExpanded = !string.IsNullOrEmpty(searchString) ? true : false;
                }
            }
            else
            {
                itemModel.IsMatch = false;
            }
            ancestors.Push(itemModel);
            foreach (var childModel in itemModel.Children)
            {
                ApplyCriteria(childModel as IPartParentViewModel, ancestors);
            }
            ancestors.Pop();
        }

        /// <summary>
        /// Case-insensitive substring test on Name; an empty string matches every node.
        /// </summary>
        bool IsSearchCriteriaMatched(IPartParentViewModel itemModel)
        {
            string matchingString = searchString.ToLowerInvariant();
            return string.IsNullOrEmpty(matchingString) ||
                itemModel.Name.ToLowerInvariant().Contains(matchingString);
        }

        /// <summary>
        /// Marks every node matched and expands only selected nodes and their ancestors. An
        /// ancestor collapsed on the way down is expanded again when a selected descendant is
        /// reached.
        /// </summary>
        void ReloadandExpandToSelections(IPartParentViewModel itemModel, Stack<IPartParentViewModel> ancestors)
        {
            itemModel.IsMatch = true;
            if (IsSelectionCriteriaMatched(itemModel))
            {
                itemModel.IsExpanded = true;
                foreach (IPartParentViewModel ancestor in ancestors)
                {
                    ancestor.IsExpanded = true;
                }
            }
            else
            {
                itemModel.IsExpanded = false;
            }

            ancestors.Push(itemModel);
            foreach (var childModel in itemModel.Children)
            {
                ReloadandExpandToSelections(childModel as IPartParentViewModel, ancestors);
            }
            ancestors.Pop();
        }

        bool IsSelectionCriteriaMatched(IPartParentViewModel itemModel)
        {
            return selectedItems != null && selectedItems.Contains(itemModel);
        }

        /// <summary>
        /// Recursively marks every node matched and collapsed, regardless of selection.
        /// </summary>
        void ReloadTreeView(IPartParentViewModel itemModel)
        {
            itemModel.IsMatch = true;
            itemModel.IsExpanded = false;
            foreach (var childModel in itemModel.Children)
            {
                ReloadTreeView(childModel as IPartParentViewModel);
            }
        }

        ContextMenu contextMenu;
        public ContextMenu ContextMenu
        {
            get { return contextMenu; }
            set
            {
                contextMenu = value;
                RaiseThisPropertyChanged("ContextMenu");
            }
        }

        private ContextMenu paletteBackgroundContextMenu;
        public ContextMenu PaletteBackgroundContextMenu
        {
            get { return paletteBackgroundContextMenu; }
            set
            {
                paletteBackgroundContextMenu = value;
                RaiseThisPropertyChanged("PaletteBackgroundContextMenu");
            }
        }

        private ContextMenu paletteItemContextMenu;
        public ContextMenu PaletteItemContextMenu
        {
            get { return paletteItemContextMenu; }
            set
            {
                paletteItemContextMenu = value;
                RaiseThisPropertyChanged("PaletteItemContextMenu");
            }
        }
    }
}
