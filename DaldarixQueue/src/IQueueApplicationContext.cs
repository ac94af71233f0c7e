using System.Reflection;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Queue.ApplicationLayer;

namespace Daldarix.Applications.Queue
{
    /// <summary>
    /// The queue application's context: the bootstrap services, the product settings with the
    /// queue server beside it, notifications and the queue controller with its window and view
    /// model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [Parent(typeof(IRootContext))]
    public interface IQueueApplicationContext : IHierarchicalContext, IAppFrameworkBootstrapContext
    {
        [Implementation(typeof(QueueProductSettings))]
        IProductSettings ProductSettings { get; }

        [Implementation(typeof(Daldarix.Presentation.BasicControls.Notifications.Notifications))]
        INotifications Notifications { get; }

        QueueApplicationController QueueApplicationController { get; }
    }
}
