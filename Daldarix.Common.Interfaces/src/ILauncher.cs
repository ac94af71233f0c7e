/*
 * Contract for a component started through a single parameterless Run call.
 */
namespace Daldarix.Common.Interfaces
{
    public interface ILauncher
    {
        void Run();
    }
}
