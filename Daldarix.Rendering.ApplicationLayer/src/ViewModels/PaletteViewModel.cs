using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.ListView;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public partial class PaletteViewModel : BaseViewModel
    {
        #region Members 

        /// <summary>
        /// The string values are property paths handed to SortDescription. The entries for None and
        /// Type are never used that way, because None adds no description and Type sorts through
        /// Comparer when one is set.
        /// </summary>
        private readonly Dictionary<SortProperties, string> _supportedSortProperties = new Dictionary<SortProperties, string>
        {
            {SortProperties.None, "None"},
            {SortProperties.Name,  "Name" },
            {SortProperties.Type,  "Type" }
        };
        /// <summary>
        /// An item passes only when every predicate in Filters accepts it, so the search predicate
        /// narrows any other filters instead of widening them.
        /// </summary>
        private readonly MultiFilter internalFilter = new MultiAndFilter();

        private IList selectedItems = new ArrayList();
        private bool hasItems = false;
        private RelayCommand _viewModeCommand;
        private bool wideThumbnails = false;
        /// <summary>
        /// Default thumbnail cell of 85 by 80 units.
        /// </summary>
        private Size itemSize = new Size(85, 80);
        private RelayCommand _sortOrderCommand;
        private RelayCommand _sortPropertyCommand;
        private bool startSearch;
        private bool showSearchBox = false;
        private Predicate<object> searchFilter;
        private string searchString;
        private ContextMenu contextMenu;
        private ContextMenu paletteBackgroundContextMenu;
        private ContextMenu paletteItemContextMenu;
        private IBaseComparer comparer;
        private Func<SortProperties> _sortPropertyGetter;
        private Action<SortProperties> _sortPropertySetter;
        private Func<ListSortDirection> _sortOrderGetter;
        private Action<ListSortDirection> _sortOrderSetter;
        #endregion

        #region Constructors
        public PaletteViewModel(IFeatureSettings featureSettings)
        {
            // Starts with an empty collection so that the first SetItems call has a valid
            // collection to unsubscribe from.
            Items = new ObservableCollection<object>();
            FeatureSettings = featureSettings;
        }
        #endregion

        #region Controls

        public IFeatureSettings FeatureSettings { get; private set; }

        /// <summary>
        /// Sets the items to show
        /// </summary>
        /// <param name="items">items must implement </param>
        public void SetItems(INotifyCollectionChanged items)
        {
            SetItems(items, null);
        }

        public void SetItems(INotifyCollectionChanged items, GroupDescription groupDescription)
        {
            if (Items != null)
            {
                // Detaches from the previous collection so that its changes no longer update
                // HasItems or FirstItem.
                Items.CollectionChanged -= ItemsCollectionChanged;
            }

            Items = items;

            if (items != null)
            {
                items.CollectionChanged += ItemsCollectionChanged;
            }


            // Each call builds a new view, so grouping from an earlier call is not carried over.
            // Pass null to show the items ungrouped.
            ViewSource = new CollectionViewSource { Source = items };

            if (groupDescription != null)
            {
                ViewSource.GroupDescriptions.Add(groupDescription);
            }

            UpdateSortDescription();

            // Counts the unfiltered source collection rather than the view, so an active search
            // never makes HasItems false.
            HasItems = ItemsSource.SourceCollection.OfType<object>().Any();

            RaisePropertyChanged("ViewSource");
            RaisePropertyChanged("ItemsSource");
            RaisePropertyChanged("FirstItem");
            RaisePropertyChanged("HasItems");

            // Moving the view's current item re-notifies SelectedItems so that bindings re-read
            // the selection.
            ItemsSource.CurrentChanged += (s, e) =>
            {
                RaisePropertyChanged("SelectedItems");
            };
        }

        /// <summary>
        /// Gets or sets the data source model
        /// </summary>
        public CollectionViewSource ViewSource { get; private set; }

        /// <summary>
        /// Gets or sets the collection form most of the elements coming from
        /// </summary>
        public INotifyCollectionChanged Items { get; private set; }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An Add can only turn HasItems from false to true, so no count is needed. Remove and
            // Reset require a recount. Replace and Move leave the value unchanged.
            if (!hasItems && e.Action == NotifyCollectionChangedAction.Add)
            {
                HasItems = true;
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove ||
                     e.Action == NotifyCollectionChangedAction.Reset)
            {
                HasItems = ItemsSource.SourceCollection.OfType<object>().Any();
            }

            // Any change can shift which item sits at index 0 of the sorted and filtered view.
            RaisePropertyChanged("FirstItem");
        }

        /// <summary>
        /// Gets or sets the filtered data to show
        /// </summary>
        public ListCollectionView ItemsSource { get { return (ListCollectionView)ViewSource.View; } }

        /// <summary>
        /// Gets or sets the first element 
        /// </summary>
        /// <not>This is usefull when binding the view if no up cast solution is availabe</not>
        public object FirstItem
        {
            get
            {
                // Reads the filtered, sorted view, so this is the first item the user sees. It is
                // null when nothing is visible.
                if (ViewSource != null && ItemsSource.Count > 0)
                {
                    return ItemsSource.GetItemAt(0);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets wheter the view has items to show
        /// </summary>
        public bool HasItems
        {
            get
            {
                return hasItems;
            }
            private set
            {
                if (hasItems != value)
                {
                    hasItems = value;
                    RaiseThisPropertyChanged("HasItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected palette items
        /// </summary>
        public IList SelectedItems
        {
            get { return selectedItems; }
            set
            {
                // HasSelectedItems and IsselectedItemVideoDecal derive from this list, so they are
                // raised with it.
                selectedItems = value;
                RaiseThisPropertyChanged("SelectedItems");
                RaisePropertyChanged("HasSelectedItems");
                RaisePropertyChanged("IsselectedItemVideoDecal");
            }
        }

        /// <summary>
        /// Gets or sets if palette has items selected
        /// </summary>
        public bool HasSelectedItems
        {
            // Both null and an empty list count as no selection.
            get { return selectedItems != null && selectedItems.Count > 0; }
        }

        /// <summary>
        /// Gets or sets if the selection contains a video decal
        /// </summary>
        public bool IsselectedItemVideoDecal
        {
            get
            {
                return SelectedItems.OfType<IDecalViewModel>().Cast<DecalViewModel>().Any
                    (decalViewmodel => decalViewmodel.IsVideoTexture);
            }
        }


        #endregion

        #region View commands

        /// <summary>
        /// Gets the displayed mode command
        /// </summary>
        public ICommand ViewModeCommand
        {
            get
            {
                if (_viewModeCommand == null)
                {
                    // The command parameter must be a ViewModes value, because the cast is
                    // unchecked.
                    _viewModeCommand = new RelayCommand(obj => ViewMode = (ViewModes)obj);
                }

                return _viewModeCommand;
            }
        }

        /// <summary>
        /// Gets or sets the control to get the view model from.
        /// </summary>
        public Func<ViewModes> ViewModeGetter { get; set; }

        /// <summary>
        /// Gets or sets the control to set the view model to.
        /// </summary>
        public Action<ViewModes> ViewModeSetter { get; set; }

        /// <summary>
        /// Gets or sets the displayed mode
        /// </summary>
        public ViewModes ViewMode
        {
            // The displayed mode is held by whoever supplies ViewModeGetter. Without one, Normal
            // is reported.
            get { return ViewModeGetter != null ? ViewModeGetter() : ViewModes.Medium; }
            set
            {
                ViewModeSetter?.Invoke(value);
                RaiseThisPropertyChanged("ViewMode");
            }
        }

        /// <summary>
        /// Gets or sets wheter the thumbnails should be rendered in a wide aspect or not.
        /// </summary>
        public bool WideThumbnails
        {
            get { return wideThumbnails; }
            set
            {
                wideThumbnails = value;
                RaiseThisPropertyChanged("WideThumbnails");
            }
        }

        /// <summary>
        /// Gets the curretn size of the items in the view
        /// </summary>
        public Size ItemSize
        {
            get { return itemSize; }
            set
            {
                itemSize = value;
                RaiseThisPropertyChanged("ItemSize");
                RaisePropertyChanged("ItemWidth");
                RaisePropertyChanged("ItemHeight");
            }

        }

        /// <summary>
        /// Gets or sets the width of displayed items
        /// </summary>
        public double ItemWidth
        {
            get { return itemSize.Width; }
            set
            {
                // Only the width changes. Going through ItemSize raises ItemSize, ItemWidth and
                // ItemHeight together, so size bindings stay consistent. For example, setting 120
                // on 85x80 gives 120x80.
                double width = value;
                double height = itemSize.Height;
                ItemSize = new Size(width, height);
            }
        }

        /// <summary>
        /// Gets or sets the height of the displayed item
        /// </summary>
        public double ItemHeight
        {
            get { return itemSize.Height; }
            set
            {
                // Only the height changes. For example, setting 100 on 85x80 gives 85x100.
                double height = value;
                double width = itemSize.Width;
                ItemSize = new Size(width, height);
            }
        }

        /// <summary>
        /// Gets or sets the sorting property
        /// </summary>
        public SortProperties SortProperty
        {
            // The value lives outside this class. Without a getter, None is reported, and the sort
            // then falls back to the source order.
            get { return SortPropertyGetter != null ? SortPropertyGetter() : SortProperties.None; }
            set
            {
                SortPropertySetter?.Invoke(value);
                RaiseThisPropertyChanged("SortProperty");
                // The setter runs first so that UpdateSortDescription reads the new value back
                // through the getter.
                UpdateSortDescription();
            }
        }

        /// <summary>
        /// Gets or sets the sorting order direction (ascending/descending)
        /// </summary>
        public ListSortDirection SortOrder
        {
            // Ascending is assumed when no getter is supplied.
            get { return SortOrderGetter != null ? SortOrderGetter() : ListSortDirection.Ascending; }
            set
            {
                SortOrderSetter?.Invoke(value);
                RaiseThisPropertyChanged("SortOrder");
                // Re-sorts immediately so that the view matches the new direction.
                UpdateSortDescription();
            }
        }

        /// <summary>
        /// Gets the supported sort properties for this palette view model
        /// </summary>
        public IEnumerable<SortProperties> SupportedSortProperties => _supportedSortProperties.Keys;

        /// <summary>
        /// Gets the commanmd that sets the sort order.
        /// </summary>
        /// <value>Type: <see cref="ListSortDirection"/></value>
        public ICommand SortOrderCommand
        {
            get
            {
                return _sortOrderCommand ?? (_sortOrderCommand = new RelayCommand(SortOrderCommandHandler));
            }
        }

        /// <summary>
        /// Gets the command that sets the sort property.
        /// </summary>
        /// <value>Type: <see cref="SortProperties"/></value>
        public ICommand SortPropertyCommand
        {
            get { return _sortPropertyCommand ?? (_sortPropertyCommand = new RelayCommand(SortPropertyCommandHandler)); }
        }

        private void SortOrderCommandHandler(object param)
        {
            // Parameters of any other type are ignored, so a wrongly bound command does nothing.
            if (!(param is ListSortDirection direction)) return;
            SortOrder = direction;
        }

        private void SortPropertyCommandHandler(object param)
        {
            if (!(param is SortProperties property)) return;
            SortProperty = property;
        }

        private void UpdateSortDescription()
        {
            if (ViewSource == null)
            {
                return;
            }

            // Deferring the refresh makes the clear and re-add below cost a single re-sort when
            // the block is disposed. The early return inside still disposes it, so the custom-sort
            // path also refreshes exactly once.
            using (ViewSource.DeferRefresh())
            {
                ViewSource.SortDescriptions.Clear();
                // A custom comparer and sort descriptions are alternatives on a
                // ListCollectionView. Clearing CustomSort first lets the sort-description path
                // below take effect; otherwise a comparer left over from an earlier Type sort
                // would still be in place.
                ItemsSource.CustomSort = null;

                // NOTE: the check for 'SortProperty == SortProperties.Type' triggers a special case: The custom
                //       comparer - _not_ the ViewSource.Source.SortDescription.
                if (SortProperty == SortProperties.Type && Comparer != null)
                {
                    // The direction is pushed into the comparer before it is assigned, because the
                    // view sorts as soon as the deferred refresh ends.
                    Comparer.SortOrder = SortOrder;
                    ItemsSource.CustomSort = (IComparer)Comparer;
                    return;
                }

                // NOTE: this code assumes that _all_ entries are derived from IBase. If that will ever be
                //       changed, the assumption below need to be updated accordingly. In addition,
                //       'SortProperties.Type' is a special case which is treated above.
                ViewSource.SortDescriptions.Clear();
                // None adds no description, so the view keeps the source collection's order.
                if (SortProperty != SortProperties.None)
                {
                    // The dictionary value is used as the property path, so "Name" sorts on each
                    // item's Name property.
                    SortDescription sortDescription =
                    new SortDescription(_supportedSortProperties[SortProperty], SortOrder);
                    ViewSource.SortDescriptions.Add(sortDescription);
                }
            }
        }

        #region Search

        /// <summary>
        /// Gets or sets if the searching mode has been activated.
        /// </summary>
        public bool StartSearch
        {
            get
            {
                return startSearch;
            }

            set
            {
                startSearch = value;

                // Leaving search mode clears the text, which also removes the search predicate
                // from the filter.
                if (!startSearch)
                {
                    SearchString = string.Empty;
                }

                RaiseThisPropertyChanged("StartSearch");
            }
        }

        /// <summary>
        /// Gets or sets if the search box should be visible in the UI
        /// </summary>
        public bool ShowSearchBox
        {
            get
            {
                return showSearchBox;
            }

            set
            {
                showSearchBox = value;
                RaiseThisPropertyChanged("ShowSearchBox");
            }
        }

        /// <summary>
        /// Gets or sets the filter that will run when the text changes
        /// </summary>
        public Predicate<object> SearchFilter
        {
            get { return searchFilter; }
            set
            {
                searchFilter = value;
                UpdateFilter();
            }
        }

        /// <summary>
        /// Gets or sets the text on the search box
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
            set
            {
                searchString = value;
                RaiseThisPropertyChanged("SearchString");
                UpdateFilter();
                // Raised after UpdateFilter so that bindings read the count of the newly filtered
                // view.
                RaisePropertyChanged("EmptySearchResults");
            }
        }

        /// <summary>
        /// Tries to updated the filter or adds it
        /// </summary>
        private void UpdateFilter()
        {
            // The search predicate is in the filter list only while a search string is present.
            // The Contains check keeps repeated keystrokes from adding the same predicate again.
            if (!string.IsNullOrEmpty(searchString))
            {
                if (!internalFilter.Filters.Contains(searchFilter))
                {
                    internalFilter.Filters.Add(searchFilter);
                }
            }
            else
            {
                internalFilter.Filters.Remove(searchFilter);
            }

            RefreshFilter();
        }

        /// <summary>
        ///  Check if the current search string did not provide any results
        /// </summary>
        public bool EmptySearchResults
        {
            get
            {
                // True only when a search is active and nothing matches. An empty palette with no
                // search text reports false, which keeps the two cases apart for the UI.
                return !string.IsNullOrEmpty(searchString) && ItemsSource.Count == 0;
            }
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Gets or sets the context menu for the palette
        /// </summary>
        public ContextMenu ContextMenu
        {
            get
            {
                return contextMenu;
            }

            set
            {
                contextMenu = value;
                RaiseThisPropertyChanged("ContextMenu");
            }
        }

        /// <summary>
        /// Gets or sets the palette background context menu for the palette
        /// </summary>
        public ContextMenu PaletteBackgroundContextMenu
        {
            get
            {
                return paletteBackgroundContextMenu;
            }

            set
            {
                paletteBackgroundContextMenu = value;
                RaiseThisPropertyChanged("PaletteBackgroundContextMenu");
            }
        }

        /// <summary>
        /// Gets or sets the palette item context menu for the palette
        /// </summary>
        public ContextMenu PaletteItemContextMenu
        {
            get
            {
                return paletteItemContextMenu;
            }

            set
            {
                paletteItemContextMenu = value;
                RaiseThisPropertyChanged("PaletteItemContextMenu");
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the comparer to be used when sorting by <see cref="SortProperties.Type"/>.
        /// </summary>
        public IBaseComparer Comparer
        {
            // Used only when SortProperty is Type. With no comparer, the Type sort falls through
            // to the sort-description path.
            get
            {
                return comparer;
            }
            set
            {
                comparer = value;
                RaiseThisPropertyChanged("Comparer");
            }
        }

        /// <summary>
        /// Gets or sets the functionality to retrieve the current sort property
        /// </summary>
        /// <value>Type: <see cref="SortProperties"/></value>
        public Func<SortProperties> SortPropertyGetter
        {
            get { return _sortPropertyGetter; }
            set
            {
                _sortPropertyGetter = value;
                RaiseThisPropertyChanged("SortPropertyGetter");
                // Replacing the getter can change the effective sort property, so the view is
                // re-sorted.
                UpdateSortDescription();
            }
        }

        /// <summary>
        /// Gets or sets the functionality to set the current sort property
        /// </summary>
        /// <value>Type: <see cref="SortProperties"/></value>
        public Action<SortProperties> SortPropertySetter
        {
            get { return _sortPropertySetter; }
            set
            {
                _sortPropertySetter = value;
                RaiseThisPropertyChanged("SortPropertySetter");
            }
        }

        /// <summary>
        /// Gets or sets the functionality to retrieve the <see cref="ListSortDirection"/>.
        /// </summary>
        /// <value>Type: <see cref="ListSortDirection"/></value>
        public Func<ListSortDirection> SortOrderGetter
        {
            get { return _sortOrderGetter; }
            set
            {
                _sortOrderGetter = value;
                RaiseThisPropertyChanged("SortOrderGetter");
                // Replacing the getter can change the effective direction, so the view is
                // re-sorted.
                UpdateSortDescription();
            }
        }

        /// <summary>
        /// Gets or sets the functionality to set the <see cref="ListSortDirection"/>.
        /// </summary>
        /// <value>Type: <see cref="ListSortDirection"/></value>
        public Action<ListSortDirection> SortOrderSetter
        {
            get { return _sortOrderSetter; }

            set
            {
                _sortOrderSetter = value;
                RaiseThisPropertyChanged("SortOrderSetter");
            }
        }
        #endregion
    }

    [Obfuscation(Exclude = true)]
    public class NameIntegerPair
    {
        public int Value { get; set; }
        public string Name { get; set; }
    }
}
