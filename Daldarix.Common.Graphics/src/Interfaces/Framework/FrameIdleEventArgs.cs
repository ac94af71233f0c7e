using System;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Event Args that encapsulate events that are triggered when the app is idle
    /// </summary>
    public class FrameIdleEventArgs : EventArgs
    {

    }
}
