using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Drawing.Manage;

namespace Daldarix.LorbeTra.Drawing.Shell {
    /// <summary>
    /// The Synchronous Drawing Context - This context uses the AbstractDrawingContext but sets BaseImplicitDeviceContext 
    /// false and uses ImmediateDrawingContext()  to set the ImmediateDeviceContext of LorbeTraDeviceManager.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDrawingContext : IDrawingBaseContext {
        /// <summary>
        /// A class with an unhinged name used to test class and namespace based visualization.
        /// </summary>
        [Build(CreationRules.OnlyAccessedWithImmediateExecution)]
        QueueFrameOnGlobalDrawingSettingsChangesOperator SomeClassWithALongName { get; }
    }
}
