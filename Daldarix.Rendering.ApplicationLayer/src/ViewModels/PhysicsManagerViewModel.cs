namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System.Reflection;

    /// <summary>
    /// Data context of the physics manager panel in the timeline's edit panel; the panel's
    /// buttons act through the physics commands.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PhysicsManagerViewModel : BaseViewModel
    {
    }
}
