using System.Windows;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Queue.Client.Interfaces;
using Daldarix.Queue.Client.Manage;

namespace Daldarix.Applications.Queue
{
    /// <summary>
    /// Starts the queue application: builds its context, hands it the queue client, which needs
    /// this dispatcher, and starts the controller, which shows the queue window. The application
    /// ends when the controller exits.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var context = ContextManager.CreateStandaloneManager().PromoteDefault<IQueueApplicationContext>();
            context.RegisterService<IQueueClient>(new QueueClient(context.Notifications, context.SharedApplicationSettings, Dispatcher, new DummyProgressManager(), context.ProductSettings, context.UserSettings));

            var controller = context.QueueApplicationController;
            controller.Exited += (sender, args) => Shutdown();
            controller.Start();
        }
    }
}
