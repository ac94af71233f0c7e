/*
 * Exposes the main window and a method that shows it.
 */
using System.Reflection;

namespace Boost.NordaTor
{
    [Obfuscation(Exclude = true)]
    public interface IBoostNordaTorController
    {
        BoostMainWindow Window { get; }

        void ShowWindow();
    }
}
