/*
 * Treats any property change reported by the changes source as activity and postpones idleness.
 * The handler is attached in OnBuiltUp and detached in OnTearingDown, so the two calls must pair
 * up. Without teardown, the event keeps this instance reachable and it goes on delaying idleness.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.Framework;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public class IdleDelayFromDocumentChanges : IBuilderAware
    {
        private IChanges changes;
        private IIdleManager idleManager;
   
        public IdleDelayFromDocumentChanges(IChanges changes, IIdleManager idleManager)
        {
            this.changes = changes;
            this.idleManager = idleManager;
        }

        /// <summary>
        /// The event details are ignored, so every property change counts the same.
        /// </summary>
        private void delayIdle(object sender, DataModelPropertyChangedEventArgs e)
        {
            this.idleManager.DelayIdleness();
        }

        public void OnBuiltUp(string id)
        {
            this.changes.PropertyChanged += delayIdle;
        }

        public void OnTearingDown()
        {
            this.changes.PropertyChanged -= delayIdle;
        }
    }
}
