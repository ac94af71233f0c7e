/*
 * Abstract Windows Forms control base whose subclasses must provide a readable and writable
 * selected state.
 */
using System.Windows.Forms;

namespace Daldarix.Common.Interfaces.Controls
{
    public abstract class IconButtonControlBase : Control
    {
        public abstract bool IsSelected { get; set; }
    }
}
