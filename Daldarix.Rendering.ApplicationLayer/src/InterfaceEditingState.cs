using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Whether the user is editing through the interface (dragging a manipulator, a slider, ...);
    /// the drawing skips its final passes while it is.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class InterfaceEditingState : IInterfaceEditingStateWrite
    {
        private bool isEditing;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing == value)
                {
                    return;
                }

                isEditing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEditing"));
            }
        }
    }
}
