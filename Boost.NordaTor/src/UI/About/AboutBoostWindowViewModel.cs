using System.Reflection;
using Daldarix.UI.About;

namespace Boost.NordaTor.UI.About
{
    /// <summary>
    /// The About window's view model of Boost: the common About values.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class AboutBoostWindowViewModel : AboutWindowViewModel
    {
    }
}
