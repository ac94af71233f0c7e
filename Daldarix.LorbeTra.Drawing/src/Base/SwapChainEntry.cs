using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing;

using SharpDX;
using SharpDX.DXGI;


namespace Daldarix.LorbeTra.Drawing.Base
{
    public class SwapChainEntry
    {
        public SwapChain SwapChain { get; set; }

        public Int2 Resolution { get; set; }

        /// <summary>
        /// Stores the last control this chain presented into; comparing it with the current control
        /// shows when the target has changed.
        /// </summary>
        public IDrawControl LastControlPresentedInto { get; set; }

        // We need to keep track of presents to entry in order to handle RenderInBackgroundThread=false
        public int PresentCount { get; set; }
        /// <summary>
        /// The count of a pass whose type has not been set.
        /// </summary>
        public int Usagecount { get; set; }
    }
}
