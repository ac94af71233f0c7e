using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    /// <summary>
    /// Keeps a view's currents and the document view model's current items in step; the view
    /// context builds one per view. Nothing is called through it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICurrentsManager
    {
    }
}
