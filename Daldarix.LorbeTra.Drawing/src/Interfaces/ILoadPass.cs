/*
 * Loads the GPU data a pass sequence needs, reports progress through an IProgressState, and
 * returns its outcome as a bool.
 */
using System;
using SharpDX.DXGI;
using Daldarix.LorbeTra.Drawing.Low;
using System.Windows.Media;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Graphics.Direct3DWrapper;
using System.Windows;
using Daldarix.LorbeTra.Drawing.Events;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ILoadPass
    {
        /// <summary>
        /// Subscribers receive OutOfVideoMemoryEventArgs when video memory runs short.
        /// </summary>
        event EventHandler<OutOfVideoMemoryEventArgs> OutOfVideoMemoryEvent;

        bool LoadGPUData(IPassSequence passSequence, IProgressState progressState);
    }
}
