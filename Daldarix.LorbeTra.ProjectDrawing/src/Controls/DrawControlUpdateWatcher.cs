/*
 * Turns real size changes of a watched draw control into viewport-change frame requests for its
 * controller. BeginWatching stores the controller and target and subscribes to the target's
 * SizeChanged event, and FinishWatching unsubscribes. Between those two calls, each size event
 * that alters the width or height queues one frame through the injected queueing service.
 */
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using System.Windows;

namespace Daldarix.LorbeTra.ProjectDrawing.Controls
{
    public class DrawControlUpdateWatcher
    {
        private readonly IFrameQueueing frameQueueing;
        private IDrawController watchingController;
        private IDrawControl watchingTarget;

        public DrawControlUpdateWatcher(IFrameQueueing frameQueueing)
        {
            this.frameQueueing = frameQueueing;
        }

        public void BeginWatching(IDrawController controller, IDrawControl target)
        {
            this.watchingController = controller;
            this.watchingTarget = target;
            if (watchingTarget != null)
            {
                watchingTarget.SizeChanged += target_SizeChanged;
            }
        }

        public void FinishWatching()
        {
            if (watchingTarget != null)
            {
                watchingTarget.SizeChanged -= target_SizeChanged;
            }
        }

        private void target_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Events where both width and height are unchanged queue nothing. For example, 800x600
            // to 800x600 returns early, while 800x600 to 800x601 queues a frame.
            if (e.PreviousSize.Width == e.NewSize.Width)
            {
                if (e.PreviousSize.Height == e.NewSize.Height)
                {
                    return;
                }
            }
            frameQueueing.QueueFrameFor(watchingController, QueueFrameType.ViewportChanged);
        }
    }
}
