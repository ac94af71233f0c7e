/*
 * Holds the settings for launching instances: image, instance type, key pair, availability zone,
 * placement group, security groups, a WorkFlowStep, and a minimum and maximum count. It only
 * stores values; nothing here checks them, including whether MinInstances is at most MaxInstances.
 */
#region Namespaces

using System.Collections.Generic;
using Daldarix.Cloud.Common;

#endregion Namespaces

namespace Daldarix.QueueServer.Common
{
    internal class InstanceDefinition
    {
        #region Constructors

        /// <summary>
        /// SecurityGroups starts empty so callers can add to it straight away, but the setter can
        /// still replace it with null.
        /// </summary>
        public InstanceDefinition()
        {
            SecurityGroups = new List<string>();
        }

        #endregion Constructors

        #region Properties

        public string Name { get; set; }
        public WorkFlowStep SpecialityStep { get; set; }
        public string ImageId { get; set; }
        public List<string> SecurityGroups { get; set; }
        public string InstanceType { get; set; }
        public string KeyPairName { get; set; }
        public string AvailabilityZone { get; set; }
        public string PlacementGroup { get; set; }
        public short MinInstances { get; set; }
        public short MaxInstances { get; set; }

        #endregion Properties
    }
}
