/*
 * Event data for a drag that carries the mouse button and the list of dragged items. Both are
 * fixed at construction and exposed read-only, and the list reference is returned exactly as it
 * was passed in.
 */
using System;
using System.Collections;
using System.Windows.Input;

namespace Daldarix.Common.Interfaces.Manipulate
{
    public class DragItemsEventArgs : EventArgs
    {
        private readonly MouseButton button;
        private readonly IList items;

        public DragItemsEventArgs(MouseButton button, IList items)
        {
            this.button = button;
            this.items = items;
        }

        public MouseButton Button
        {
            get
            {
                return button;
            }
        }

        public IList Items
        {
            get
            {
                return items;
            }
        }
    }

}
