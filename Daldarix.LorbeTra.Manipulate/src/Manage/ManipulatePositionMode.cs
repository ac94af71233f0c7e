using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Manipulate;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// A mode denoting how an IManipulatePosition assets should be manipulated.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ManipulatePositionMode : IManipulatePositionMode, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Gets or sets whether the manipulate position should move relative to the viewpoint or use an absolute position.
        /// </summary>
        public bool AbsoluteMode
        {
            get
            {
                return absoluteMode;
            }
            set
            {
                // Skip equal values so listeners get no notification when nothing changed.
                if (absoluteMode == value)
                    return;

                absoluteMode = value;
                // The string must match the property name, or bound listeners miss the change.
                PropertyChanged.RaiseThisPropertyChanged(this, "AbsoluteMode");
            }
        }
        /// <summary>
        /// True by default, so new instances use absolute positioning.
        /// </summary>
        private bool absoluteMode = true;

        #endregion Members

        #region Events

        /// <summary>
        /// Occurs on property change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events
	}
}
