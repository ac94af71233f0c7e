using System.Reflection;
using Daldarix.LorbeTra.Manipulate.Mouse;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    /// <summary>
    /// A drag that paints the faces to split off: each motion step goes to the part splitting
    /// viewport data while it is enabled, bound to the viewport the drag runs in.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PartSplitPreviewMouseActor : DelegatedMouseDragActor {

        public PartSplitPreviewMouseActor(IPartSplittingViewportData viewportData)
            : base((viewport, currentLoc, newLoc) => {
                if (!viewportData.Enabled) {
                    return false;
                }
                viewportData.MouseLocationChanged(viewport, currentLoc, newLoc);
                return true;
            }) {
        }
    }
}
