/*
 * Event data holding a changed swap chain entry; Resolution is read from that entry on each
 * access, so it follows any later reassignment of SwapChainEntry.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.Events
{
    public class SwapChainChangedArgs : EventArgs
    {
        public SwapChainEntry SwapChainEntry { get; set; }
        public Int2 Resolution => SwapChainEntry.Resolution;

        public SwapChainChangedArgs(SwapChainEntry chainEntry)
        {
            SwapChainEntry = chainEntry;
        }
    }
}
