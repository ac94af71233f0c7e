/*
 * Lists the three views the welcome window can show.
 */
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public enum WelcomeWindowView
    {
        RecentViz,
        Samples,
        RecentSylerix
    }
}
