/*
 * Names why rendering is paused, such as focus loss, a user action, or an import in progress.
 */
using System.Reflection;
namespace Daldarix.Common.Interfaces.ViewModels
{
    [Obfuscation(Exclude = true)]
    public enum NeurayPausedReason
    {
        NotRaytrace,
        LostFocus,
        User,
        Rendering,
        Importing,
        InlineRendering
    }
}
