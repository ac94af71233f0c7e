using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Low;
using IDrawControl = Daldarix.Common.Interfaces.Drawing.IDrawControl;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// An entry for each active draw control. Each entry contains a copy of the draw control, any
    /// RenderTargets used for accumulation, the resolution knownResolution,
    /// the number of accumulates and the size of the viewport.
    /// </summary>
    internal class DrawControlEntry
    {
        /// <summary>
        /// One record per active draw control, holding what the draw manager tracks for that
        /// control.
        /// </summary>
        public IDrawControl drawControl;          //!< a ptr to the draw control
        public Int2 knownResolution;           //!< the resolution the draw manager knows about
        public RenderTarget accumulationBufferFront;  //!< for keeping front accumulated data
        public RenderTarget accumulationBufferBack;   //!< for keeping back accumulated data
        public RenderTarget accumulationInput;        //!< for accumulated clip in sync shader GPU
        public int numberOfAccumulates;               //!< keeps track for sync shader
        /// <summary>
        /// This is kept separately because the viewport may differ from knownResolution.
        /// </summary>
        public Int2 viewportsize;              //!< keeps track of the viewport size (could be different from knownResolution)
    };
}
