/*
 * Render window with a write-only title, flags and DataContext, plus a three-way output-type enum.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Dali
{
    public interface IRenderWindow
    {
        string Title { set; }

        bool AnimationAllowed { set; }

        bool ShowRenderingSettings { set; }

        bool ShowSnapshotSettings { set; }

        object DataContext { set; }

        bool? DialogResult { get; }

        bool? ShowDialog();

        void Show();
    }
    
    /// <summary>
    /// Only Image has an explicit value; Animation and QuicktimeVR follow implicitly as 1 and 2.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum RenderOutputType
    {
        Image = 0,
        Animation,
        QuicktimeVR
    }
}
