/*
 * Event data carrying one settable item of the generic type.
 */
using System;

namespace Daldarix.Common.Base.Events
{
    public class ItemEventArgs<ItemClass> : EventArgs
    {
        public ItemClass Item { get; set; }
    }
}
