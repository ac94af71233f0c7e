/*
 * Lists the six tabs of a document view, from model through library.
 */
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public enum DocumentViewTabs
    {
        ModelTab,
        MaterialTab,
        SceneTab,
        CameraTab,
        ImageTab,
        LibraryTab
    }
}
