using System;
using System.Collections.Generic;

using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude=true)]
    public enum QueueFrameType
    {
        /// <summary>
        /// The numeric values belong to the public contract, so keep them stable when adding
        /// members.
        /// </summary>
        None = 0,
        RepaintOnly = 1,
        AccumulateDraw = 2,
        AccumulateDrawAndShow = 3,
        FullRedraw = 4,
        SelectionOnly = 5,
        MouseOverDraw = 6,

        /// <summary>
        /// The neuray viewport's frames after a selection change (042): one drawn even when no new
        /// ray-traced frame has come, for objects shown only while selected, and one that is not.
        /// </summary>
        KeepUpdatingStatistics = 7,
        KeepLowStatistics = 8,

        /// <summary>
        /// The names the project drawing controllers use for the same frames.
        /// </summary>
        PresentFrame = RepaintOnly,
        AccumulationFrameNonVisible = AccumulateDraw,
        AccumulationFrameVisible = AccumulateDrawAndShow,
        ViewportChanged = FullRedraw
    }
 
    [System.Reflection.Obfuscation(Exclude=true)]
    public interface IFrameQueueing
    {
        event EventHandler<DrawControlEventArgs> ControlAdded;
        event EventHandler<DrawControlEventArgs> ControlRemoved;

        event EventHandler FrameDrawing;
        event EventHandler FrameDrawn;

        event EventHandler<FrameDrawArgs> ControlDrawing;
        event EventHandler<FrameDrawArgs> ControlDrawn;

        IEnumerable<IDrawControl> RegisteredDrawControls { get; }
        /// <summary>
        /// Controls whether draw handlers are detached once a frame has been drawn.
        /// </summary>
        bool UnsubscribeOnDraw { get; set; }

        /// <summary>
        /// Registration pairs a controller with the control it paints, and the matching unregister
        /// has to pass the same pair.
        /// </summary>
        void RegisterDrawController(IDrawController controller, IDrawControl drawControl);

        void UnregisterDrawController(IDrawController controller, IDrawControl drawControl);

        bool IsDrawControllerPresent(IDrawController controller);

        /// <summary>
        /// Disabling keeps the registration but skips drawing for that controller until it is
        /// enabled again.
        /// </summary>
        void DisableDrawController(IDrawController controller);

        void EnableDrawController(IDrawController controller);

        /// <summary>
        /// Queues a frame for every registered controller. DrawFrameImmediately draws synchronously
        /// without queueing.
        /// </summary>
        void QueueFrame();

        void QueueFrame(QueueFrameType queueType);

        void QueueFrameFor(IDrawController controller);

        /// <summary>
        /// A queue type narrows the work to a repaint, an accumulation step, selection or
        /// mouse-over only.
        /// </summary>
        void QueueFrameFor(IDrawController controller, QueueFrameType queueType);

        void DrawFrameImmediately();
    }
}
