/*
 * Runs a pass sequence for a frame, with a flag that chooses whether to present the result and an
 * IProgressState for progress.
 */
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Drawing;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Controls;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPassSequenceDrawer
    {
        void DrawContextPasses(BaseFrameContext frame, IPassSequence sourcePasses, bool doPresent, IProgressState progressState);
    }
}
