using System;
using System.Collections.Generic;


namespace Daldarix.QueueServer.Common.Interfaces
{
    /// <summary>
    /// This interface provides the base set of operations that the intelligence within the QSC
    /// will utilize to instantiate/destantiate instances on a variety of different platform types
    /// (Azure, AWS, etc).
    /// </summary>
    internal interface IInstanceLauncher : IDisposable
    {
        /// <summary>
        /// These callbacks report the instances that came up or were terminated. A failed launch
        /// reports a Guid and a message; the Guid is the same type LaunchInstances returns.
        /// </summary>
        Action<IEnumerable<InstanceHandle>> InstancesRunning { get; set; }
        Action<IEnumerable<InstanceHandle>> InstancesTerminated { get; set; }
        Action<Guid, string> FailedToLaunchInstances { get; set; }

        /// <summary>
        /// Returns a Guid that identifies this launch request.
        /// </summary>
        Guid LaunchInstances(InstanceDefinition instanceInfo);

        /// <param name="instances">The set of instances to be terminated.</param>
        void TerminateInstances(IEnumerable<InstanceHandle> instances);
    }
}
