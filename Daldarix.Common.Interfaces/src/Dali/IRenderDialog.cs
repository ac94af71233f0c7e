/*
 * Render dialog built on the Windows Forms DialogResult, with write-only texts and read-only
 * RenderAnimation and AnimationFrames values.
 */
using System.Windows.Forms;

namespace Daldarix.Common.Interfaces.Dali
{
    public interface IRenderDialog
    {
        bool RenderAnimation { get; }

        int AnimationFrames { get; }

        string MainText { set; }

        string OKButtonText { set; }

        void SetProjectViewAttributes(bool projectViewHasTurntable);

        DialogResult ShowDialog();

        DialogResult DialogResult { get; }
    }
}
