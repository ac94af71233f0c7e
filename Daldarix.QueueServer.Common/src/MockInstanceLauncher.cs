/*
 * Implements IInstanceLauncher without launching anything. The constructor checks that AWS access
 * and secret keys are configured, launching returns Guid.Empty, and termination and disposal do
 * nothing.
 */
using System;
using System.Collections.Generic;
using Daldarix.QueueServer.Common.Interfaces;

namespace Daldarix.QueueServer.Common
{
    class MockInstanceLauncher : IInstanceLauncher, IDisposable
    {
        /// <summary>
        /// These callbacks can be set, but nothing in this class invokes them.
        /// </summary>
        public Action<IEnumerable<InstanceHandle>> InstancesRunning { get; set; }
        public Action<IEnumerable<InstanceHandle>> InstancesTerminated { get; set; }
        public Action<Guid, string> FailedToLaunchInstances { get; set; }

        public MockInstanceLauncher()
        {
            if (string.IsNullOrEmpty(Daldarix.QueueServer.Common.Properties.Settings.Default.AWSAccessKey)
              || string.IsNullOrEmpty(Daldarix.QueueServer.Common.Properties.Settings.Default.AWSSecretKey))
            {
                // Thrown if either key is null or empty, so the object cannot be created without
                // both settings.
                throw new System.Configuration.ConfigurationErrorsException("AWS credentials not present in configuration!");
            }
        }

        public Guid LaunchInstances(InstanceDefinition instanceInfo)
        {
                // Returns Guid.Empty as the launch identifier for every request.
                return Guid.Empty;
        }

        public void TerminateInstances(IEnumerable<InstanceHandle> instances)
        {
        }

        public void Dispose()
        {
        }
    }
}
