using System.Reflection;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// The target to draw to. Can either be on screen or to an image.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public enum FrameTargets
    {
        /// <summary>
        /// Draw to the active <see cref="IDrawControl"/>
        /// </summary>
        Control,

        /// <summary>
        /// Draw to the active <see cref="IDrawControl"/> but do not present
        /// </summary>
        ControlWithoutPresent,

        /// <summary>
        /// Draw to the <see cref="IFrameSelection.D3DImageSource"/>
        /// </summary>
        D3DImage,

        /// <summary>
        /// Draw to an offscreen buffer (see <see cref="IFrameSelection.LastDrawnOffscreenBuffer"/> for the resultant frame
        /// </summary>
        OffscreenBuffer,

        /// <summary>
        /// Draw to an offscreen antialiased buffer (see <see cref="IFrameSelection.LastDrawnOffscreenBufferMsaa"/> for the resultant frame)
        /// </summary>
        OffscreenAntialiasedBuffer,

        /// <summary>
        /// Draw to an offscreen HDR buffer (see <see cref="IFrameSelection.LastDrawnOffscreenHdrBuffer"/> for the resultant frame
        /// </summary>
        OffscreenHDRBuffer,

        /// <summary>
        /// Don't produce an image
        /// </summary>
        None
    }
}
