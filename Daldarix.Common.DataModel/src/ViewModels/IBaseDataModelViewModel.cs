/*
 * Declares the view model of a tree node: its child view models, name, visibility, tree type and
 * thumbnail, plus hooks for node deletion and for queueing a thumbnail rebuild.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Media;

    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;

    /// <summary>
    /// The view model of one data model node of the tree.
    /// </summary>
    public interface IBaseDataModelViewModel : IBaseDataModelWrapper, INotifyPropertyChanged {
        ICollection<IBaseDataModelViewModel> Children { get; }

        string Name { get; set; }

        bool IsVisible { get; set; }

        ModelTreeType ModelTreeType { get; set; }

        ImageSource Thumbnail { get; set; }

        void NodeDeleted();

        /// <summary>
        /// The force flag is passed on with the queued rebuild.
        /// </summary>
        void QueueRebuildThumbnail(bool force);
    }
}
