/*
 * Implements the launcher contract: three callbacks for instances running, terminated or failing
 * to launch, plus calls to launch and terminate. LaunchInstances returns Guid.Empty whatever
 * definition it is given, and nothing in this class raises any of the three callbacks.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.QueueServer.Common.Interfaces;

#endregion Namespaces

namespace Daldarix.QueueServer.Common
{
    internal class InstanceLauncher : IInstanceLauncher, IDisposable
    {
        #region Methods

        #region IInstanceLauncher Members

        /// <summary>
        /// Each of these callbacks may be left null; they are public, settable properties.
        /// </summary>
        public Action<IEnumerable<InstanceHandle>> InstancesRunning { get; set; }
        public Action<IEnumerable<InstanceHandle>> InstancesTerminated { get; set; }
        public Action<Guid, string> FailedToLaunchInstances { get; set; }

        public Guid LaunchInstances(InstanceDefinition instanceInfo)
        {
            return Guid.Empty;
        }

        public void TerminateInstances(IEnumerable<InstanceHandle> instances)
        {
        }

        #endregion IInstanceLauncher Members

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion IDisposable Members

        #endregion Methods
    }
}
