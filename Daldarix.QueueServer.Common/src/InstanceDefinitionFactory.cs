/*
 * Builds launch settings for a single cloud instance from a workflow step's stored configuration,
 * filling any gaps with fixed defaults.
 */
#region Namespaces

using System;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;

#endregion Namespaces

namespace Daldarix.QueueServer.Common
{
    internal class InstanceDefinitionFactory
    {
        #region Constants

        /// <summary>
        /// Every definition gets this key pair, whatever its step.
        /// </summary>
        private const string DEFAULT_KEYPAIR = "daldarix_keypair";
        private const string DEFAULT_ZONE = "us-east-1c";

        #endregion Constants

        #region Methods

        /// <summary>
        /// Builds the launch settings for a step from its stored configuration and throws when
        /// there is none.
        /// </summary>
        public static InstanceDefinition GetInstanceDefinitionBySpecialty(WorkFlowStep specialty)
        {
            var instanceDef = default(InstanceDefinition);
            var instanceSettings = InstanceConfiguration.GetInstanceSettingsBySpecialty(specialty);
            if (instanceSettings == null)
            {
                throw new ApplicationException(string.Format("No InstanceConfiguration found for specialty [{0}]",
                    specialty));
            }

            // Min and max are both 1, so each definition asks for exactly one instance; a null or
            // empty configured zone falls back to DEFAULT_ZONE.
            instanceDef = new InstanceDefinition
            {
                Name = instanceSettings.Name,
                ImageId = instanceSettings.ImageId,
                InstanceType = instanceSettings.Size,
                AvailabilityZone = !string.IsNullOrEmpty((instanceSettings.Zone))? instanceSettings.Zone : DEFAULT_ZONE,
                SpecialityStep = specialty,
                KeyPairName = DEFAULT_KEYPAIR,
                MaxInstances = 1,
                MinInstances = 1,
            };
            // The configured group is added without any check, so SecurityGroups must already hold
            // a collection when the object is built.
            instanceDef.SecurityGroups.Add(instanceSettings.SecurityGroup);
            // Render steps go in their own placement group; every other step shares a default one.
            if (specialty == WorkFlowStep.Render)
            {
                instanceDef.PlacementGroup = "RenderGroup";
            }
            else
            {
                instanceDef.PlacementGroup = "DefaultGroup";
            }

            return instanceDef;
        }

        public static InstanceDefinition GetTestInstanceDefinition()
        {
            // Test goes through the same lookup as any other step, so it also throws when no
            // configuration exists for it and lands in DefaultGroup.
            return GetInstanceDefinitionBySpecialty(WorkFlowStep.Test); 
        }
        #endregion Methods
    }
}
