/*
 * Works on a drawn frame. It returns an image in four forms: a System.Drawing Bitmap, a WPF
 * BitmapImage, a MemoryStream or an Exchange Imaging Image. It also post-processes a drawing pass
 * and presents a swap chain for a frame or to a given draw control.
 */
using System.IO;
using System.Windows.Threading;
using System.Drawing;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPostDrawPass
    {
        Bitmap AcquireImage();

        System.Windows.Media.Imaging.BitmapImage AcquireBitmapImage();

        MemoryStream AcquireMemoryStream();

        Daldarix.Exchange.Imaging.Types.Image AcquireDaldarixImage();

        void PostDrawDrawingPass(IDrawingPass drawingPass);

        void PresentSwapChain(IPassSequence sourcePasses, BaseFrameContext frame);

        void DoPresentation(SwapChainEntry targetSwapChain, IDrawControl drawControl);
    }
}
