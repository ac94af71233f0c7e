/*
 * Describes one instance as the launcher callbacks pass it: the definition it was launched from,
 * the Guid of its launch group, its id, its public and private addresses, and a state string.
 * Every property is settable and unchecked.
 */
#region Namespaces

using System;

#endregion Namespaces

namespace Daldarix.QueueServer.Common
{
    internal class InstanceHandle
    {
        #region Properties

        public InstanceDefinition InstanceDefinition { get; set; }
        public Guid InstanceLaunchGroupId { get; set; }
        public string InstanceId { get; set; }
        public string PublicDns { get; set; }
        public string PrivateIp { get; set; }
        public string PrivateDns { get; set; }
        public string State { get; set; }

        #endregion Properties
    }
}
