/*
 * Lets IIdleObserver instances register for idle callbacks at a WPF DispatcherPriority, either
 * repeatedly or once via DoOnce, with DelayIdleness to postpone idleness.
 */
using System.Reflection;
using System.Windows.Threading;

namespace Daldarix.Common.Interfaces.Framework
{
    [Obfuscation(Exclude = true)]
    public interface IIdleManager
    {
        void RegisterIdleObserver(IIdleObserver observer, DispatcherPriority priority);
        void UnregisterIdleObserver(IIdleObserver observer, DispatcherPriority priority);
        void DelayIdleness();

        void DoOnce(IIdleObserver observer, DispatcherPriority priority);
    }
    
    public interface IIdleObserver
    {
        void OnIdle();
    }
}
