/*
 * Reports whether continuous drawing is running and lets callers force it. It announces each
 * queued frame and accepts IPlayback instances to register.
 */
using System;
using Daldarix.Common.Interfaces.Playback;

namespace Daldarix.Common.Interfaces.Drawing
{
    public interface IContinuousDrawDriver
    {
        event EventHandler ContinuousDrawFrameQueued;

        bool ContinuousDrawActive { get; }

        bool ForcedContinuousDrawing { get; set; }

        void RegisterPlayback(IPlayback player);
    }
}
