/*
 * Presents a group of animations as a timeline row whose child rows are shown through a filtered,
 * sorted ListCollectionView. Setting GroupedAnimationDm moves the change handlers from the old
 * data model to the new one and replays the new model's existing keyframes as one Add. Additions
 * to and removals from the group's animations are passed on through ChildrenCollectionChanged to
 * whatever builds the child rows. PostInitialized must run after ChildrenVms is filled; until then
 * the view is null, and SearchString, SortProperty, SortOrder and the filter command only store
 * their values. Disposing clears the data model, which unhooks its handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;

/// <summary>
/// A group of animations in the timeline. Its own keyframes give its extent; its child rows are
/// listed below it, filtered and sorted as the timeline filters and sorts its top-level rows.
/// </summary>
[System.Reflection.Obfuscation(Exclude = true)]
public class GroupedAnimationVm : AKeyframeAnimationVm
{
    #region Fields

    private IGroupedAnimationDm _groupedAnimationDm;
    private ListCollectionView _childrenAnimationsView;
    private RelayCommand _animationFilterPropertyCommand;
    private bool _isExpanded;
    private bool _isMatch;
    private string _searchString;
    private SortProperties _sortProperty;
    private ListSortDirection _sortOrder;
    /// <summary>
    /// Lets Dispose tear down only on its first call.
    /// </summary>
    private bool _disposedValue;

    #endregion Fields

    public GroupedAnimationVm(IDocumentBaseContext documentContext, IUiChanger uiChanger, IFrameQueueing frameQueueing, IAnimationTimelineViewModel timelineViewModel)
        : base(documentContext, uiChanger, frameQueueing, timelineViewModel)
    {
    }

    /// <summary>
    /// Animations were added to or removed from the group's data model; the handler builds or
    /// drops their rows in <see cref="ChildrenVms"/>.
    /// </summary>
    public event NotifyCollectionChangedEventHandler ChildrenCollectionChanged;

    #region Properties

    /// <summary>
    /// Rows added after PostInitialized still pass through the view's filter and sort, because the
    /// view wraps this collection itself.
    /// </summary>
    public ObservableCollection<IAnimationViewModel> ChildrenVms { get; } = new ObservableCollection<IAnimationViewModel>();

    /// <summary>
    /// Owner types whose rows are shown.
    /// </summary>
    public ObservableCollection<AnimationOwnerType> SelectedAnimationTypes { get; } = new ObservableCollection<AnimationOwnerType>();

    public IGroupedAnimationDm GroupedAnimationDm
    {
        get => _groupedAnimationDm;
        set
        {
            // Unhooking the old model first stops a replaced or disposed model from raising
            // changes into this row.
            if (_groupedAnimationDm != null)
            {
                _groupedAnimationDm.PropertyChanged -= DataModelPropertyChanged;
                _groupedAnimationDm.Animations.CollectionChanged -= AnimationsCollectionChanged;
                _groupedAnimationDm.Keyframes.CollectionChanged -= ImmediateKeyframesCollectionChanged;
            }

            _groupedAnimationDm = value;
            if (_groupedAnimationDm != null)
            {
                _groupedAnimationDm.PropertyChanged += DataModelPropertyChanged;
                _groupedAnimationDm.Animations.CollectionChanged += AnimationsCollectionChanged;
                _groupedAnimationDm.Keyframes.CollectionChanged += ImmediateKeyframesCollectionChanged;
                // The new model's existing keyframes are fed to the keyframe handler as if they
                // had just been added; the cast requires Keyframes to be an IList.
                ImmediateKeyframesCollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)_groupedAnimationDm.Keyframes));
            }

            // These notifications are raised even when the model becomes null, so bindings drop
            // the old model's values.
            RaisePropertyChanged(nameof(AnimationDataModel));
            RaisePropertyChanged(nameof(PathStart));
            RaisePropertyChanged(nameof(PathDuration));
        }
    }

    /// <summary>
    /// Null whenever no group data model is set.
    /// </summary>
    public override IAnimationDataModel AnimationDataModel => _groupedAnimationDm;

    /// <summary>
    /// A group animates no object of its own.
    /// </summary>
    public override IAnimatableDataModel AnimatableDataModel => null;

    /// <summary>
    /// Always reads false and ignores writes, so a group can never switch to quaternion rotation.
    /// </summary>
    public override bool EnableQuaternionRotation
    {
        get => false;
        set { }
    }

    public override bool AllowRibbonToggle => false;

    /// <summary>
    /// Every row below the group: each child, followed by the rows below it when it is a group.
    /// </summary>
    public IEnumerable<IAnimationViewModel> AllChildrenRecursive =>
        ChildrenVms.SelectMany(child => new[] { child }.Concat((child as GroupedAnimationVm)?.AllChildrenRecursive ?? Enumerable.Empty<IAnimationViewModel>()));

    /// <summary>
    /// The child rows as shown; null until <see cref="PostInitialized"/>.
    /// </summary>
    public override ListCollectionView ChildrenAnimationsView => _childrenAnimationsView;

    public override bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // Skips the notification when the value is unchanged.
            if (_isExpanded == value) return;
            _isExpanded = value;
            RaiseThisPropertyChanged();
        }
    }

    /// <summary>
    /// A row below the group matches the search, so the group is shown whatever its own name.
    /// </summary>
    public bool IsMatch
    {
        get => _isMatch;
        set
        {
            if (_isMatch == value) return;
            _isMatch = value;
            RaiseThisPropertyChanged();
        }
    }

    public string SearchString
    {
        get => _searchString;
        set
        {
            // Unlike IsExpanded, this always notifies and refreshes, even for the same text; the
            // refresh reruns ShowsChild on every child.
            _searchString = value;
            RaiseThisPropertyChanged();
            _childrenAnimationsView?.Refresh();
        }
    }

    public SortProperties SortProperty
    {
        get => _sortProperty;
        set
        {
            // Any change rebuilds the view's sort descriptions.
            _sortProperty = value;
            RaiseThisPropertyChanged();
            UpdateSortDescription();
        }
    }

    public ListSortDirection SortOrder
    {
        get => _sortOrder;
        set
        {
            _sortOrder = value;
            RaiseThisPropertyChanged();
            UpdateSortDescription();
        }
    }

    /// <summary>
    /// An owner type toggles that type; true shows all types and false none.
    /// </summary>
    public ICommand AnimationFilterPropertyCommand => _animationFilterPropertyCommand ?? (_animationFilterPropertyCommand = new RelayCommand(param =>
    {
        // Passing a type that is selected removes it; passing it again adds it back, since Remove
        // returns false only when the type was absent.
        if (param is AnimationOwnerType owner)
        {
            if (!SelectedAnimationTypes.Remove(owner))
            {
                SelectedAnimationTypes.Add(owner);
            }
        }
        else if (param is bool toggleAll)
        {
            // Clearing first means true leaves exactly one entry per enum value rather than
            // duplicates.
            SelectedAnimationTypes.Clear();
            if (toggleAll)
            {
                foreach (AnimationOwnerType type in Enum.GetValues(typeof(AnimationOwnerType)))
                {
                    SelectedAnimationTypes.Add(type);
                }
            }
        }
        else
        {
            // Any other argument, null included, is rejected.
            throw new ArgumentException("Not a valid Argument!");
        }

        _childrenAnimationsView?.Refresh();
    }));

    #endregion Properties

    #region Methods

    /// <summary>
    /// Called once the group has its data model, its child rows and the timeline's filter, search
    /// and sort settings: builds the view of the child rows.
    /// </summary>
    public void PostInitialized()
    {
        // The filter is set before any sort, so ShowsChild decides which rows the sort sees.
        _childrenAnimationsView = new ListCollectionView(ChildrenVms) { Filter = ShowsChild };
        UpdateSortDescription();
        // The property has no setter, so bindings learn of the new view only through this
        // notification.
        RaisePropertyChanged(nameof(ChildrenAnimationsView));
    }

    public bool HasDescendant(IAnimationViewModel animation)
    {
        // For group A holding group B holding row C, A.HasDescendant(C) is true, because the
        // recursion walks the whole tree.
        return AllChildrenRecursive.Contains(animation);
    }

    private bool ShowsChild(object item)
    {
        var animation = (IAnimationViewModel)item;
        // The type filter comes first: with no types selected every row is hidden, including
        // groups that match the search.
        if (!SelectedAnimationTypes.Contains(animation.OwnerType))
        {
            return false;
        }

        // The && binds tighter than ||, so a row passes when it is a matching group, or when the
        // search is null or empty.
        if (animation is GroupedAnimationVm group && group.IsMatch || string.IsNullOrEmpty(SearchString))
        {
            return true;
        }

        // Lowercasing both sides with the invariant culture makes a row named "Lamp" match the
        // searches "am" and "LAM".
        return animation.Name.ToLowerInvariant().Contains(SearchString.ToLowerInvariant());
    }

    private void UpdateSortDescription()
    {
        // PostInitialized calls this again once the view exists, so nothing is lost here.
        if (_childrenAnimationsView == null)
        {
            return;
        }

        // Deferring makes the clear and the add one re-sort; any other SortProperty leaves no
        // description, so rows keep the order of ChildrenVms.
        using (_childrenAnimationsView.DeferRefresh())
        {
            _childrenAnimationsView.SortDescriptions.Clear();
            if (SortProperty == SortProperties.Name)
            {
                _childrenAnimationsView.SortDescriptions.Add(new SortDescription(nameof(Name), SortOrder));
            }
            else if (SortProperty == SortProperties.Type)
            {
                _childrenAnimationsView.SortDescriptions.Add(new SortDescription(nameof(OwnerType), SortOrder));
            }
        }
    }

    private void AnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // The data model's arguments are forwarded unchanged, with this group as the sender.
        ChildrenCollectionChanged?.Invoke(this, e);
    }

    private void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The model's "Active" is raised as IsVisible; property names not listed here are ignored.
        if (e.PropertyName == "Name")
        {
            RaisePropertyChanged(nameof(Name));
        }
        else if (e.PropertyName == "Active")
        {
            RaisePropertyChanged(nameof(IsVisible));
        }
        else if (e.PropertyName == "IsLocked")
        {
            RaisePropertyChanged(nameof(IsLocked));
        }
        else if (e.PropertyName == nameof(ElementColor))
        {
            RaisePropertyChanged(nameof(ElementColor));
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                // Going through the setter unhooks all three handlers and notifies bindings.
                GroupedAnimationDm = null;
            }

            _disposedValue = true;
        }

        // The base is disposed on every call, even one that skips the teardown above.
        base.Dispose(disposing);
    }

    #endregion Methods
}
