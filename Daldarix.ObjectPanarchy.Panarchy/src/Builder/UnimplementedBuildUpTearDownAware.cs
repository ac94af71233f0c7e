/*
 * Callback interfaces for built objects. BuildTransaction calls OnBuiltUp once injection is done,
 * and OnBuildUpFail on the queued objects when a build fails. ITearDownAware declares a teardown
 * callback.
 */
using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
    [Obfuscation(Exclude = true)]
    public interface IBuildUpAware
    {
        /// <summary>
        /// BuildTransaction passes null for this argument.
        /// </summary>
        void OnBuiltUp(string dummy);
    }

    [Obfuscation(Exclude = true)]
    public interface IBuildUpFail
    {
        void OnBuildUpFail();
    }

    [Obfuscation(Exclude = true)]
    public interface ITearDownAware
    {
        void OnTearingDown();
    }
}
