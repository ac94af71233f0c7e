namespace Daldarix.Common.DataModel.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Input;

    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;

    /// <summary>
    /// A node in the model and part tree. It carries undo history and shadow catcher flags and is
    /// disposable.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPartParentViewModel : IBaseDataModelViewModel, IListUndoHistory, IShadowCatcherNodeVm, IDisposable {
        /// <summary>
        /// The node above this one in the tree.
        /// </summary>
        IPartParentViewModel Parent { get; }

        // Whether or not the node is expanded (in the tree view).
        bool IsExpanded { get; set; }

        // Whether or not the node is selected (in the tree view).
        bool IsSelected { get; set; }

        // Whether or not to re generate the thumbnail when this item is modified.
        bool DoGenerateThumbnail { get; set; }

        // Whether or not child part view models should be automatically regenerate thumbnails and apply them to this part.
        bool ApplyChildChangesToThumbnail { get; set; }
        /// <summary>
        /// IsMatch is set from outside and is separate from selection.
        /// </summary>
        bool IsMatch { get; set; }
        bool ShowPhysicsItems { get; }

        /// <summary>
        /// The settable flag that sits next to the read-only IsVisible.
        /// </summary>
        bool PartiallyVisible { get; set; }
        bool IsVisible { get; }

        /// <summary>
        /// Tree editing commands for the UI to bind to.
        /// </summary>
        ICommand MovePartsToGroupCommand { get; }
        ICommand CreateNewGroupCommand { get; }
        ICommand ReorderPartsCommand { get; }
        ICommand ShowAllPartsCommand { get; }

        // Enables or disables this and every descendent part of this visibility.
        void SetIsVisible(bool value);
        // Enables or disables this and every descendent part of this speciffied value
        void SetIsEnabled(bool value, bool updateChildren);
        // Enables or disables this and every descendent part of this speciffied value
        void SetShowInEnvironmentOnly(bool value, bool updateChildren);
        // Sets the given tree node to be visible, and sets all other nodes to be invisible.
        void ShowOnly(IBaseDataModelViewModel part);

        /// <summary>
        /// This node followed by every node below it.
        /// </summary>
        IEnumerable<IPartParentViewModel> GetSelfAndDescendents();

        // Returns everything except the passed in viewmodel and its descendents.
        IEnumerable<IPartParentViewModel> GetSelfAndDescendentsExcept(IPartParentViewModel thiss);

        /// <summary>
        /// GetModel and GetDataModelInstance are two separate lookups, and both return
        /// IBaseDataModel.
        /// </summary>
        IBaseDataModel GetModel();
        /// <summary>
        /// Pass true to have the child nodes refresh their counts as well.
        /// </summary>
        void UpdatePolygonCount(bool refreshChildren);
        IBaseDataModel GetDataModelInstance();

        // Sets the model tree type AND does a appropriate refreshes.
        void SetModelTreeType();
    }
}
