/*
 * Wraps one captured set of object positions so it can be shown in a list, with a thumbnail and
 * selection and pin flags. These flags raise PropertyChanged on every set, even when the value is
 * unchanged.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// One recorded simulation state: the position each simulated document object had. Data holds
    /// that map.
    /// </summary>
    public class SimulationStateViewModel : BindableObject, ISimulationStateViewModel
    {
        private ImageSource _thumbnail;
        private bool _isSelected;
        private bool _isPinned;

        public SimulationStateViewModel(IDictionary<IPositionableDataModel, Matrix34> positions)
        {
            // Keeps the caller's dictionary itself, so later changes to that dictionary show
            // through Positions and Data.
            Positions = positions;
        }

        public IDictionary<IPositionableDataModel, Matrix34> Positions { get; }

        public ImageSource Thumbnail
        {
            get { return _thumbnail; }
            set { _thumbnail = value; RaiseThisPropertyChanged(); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; RaiseThisPropertyChanged(); }
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set { _isPinned = value; RaiseThisPropertyChanged(); }
        }

        public bool IsDummy => false;

        /// <summary>
        /// Returns the same dictionary instance as Positions, typed as object.
        /// </summary>
        public object Data => Positions;
    }
}
