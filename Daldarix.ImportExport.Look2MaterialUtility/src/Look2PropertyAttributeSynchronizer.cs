/*
 * Runs each entry of Look2ValueMappings.ValueMappings through Look2ValueMappingApplicator for one
 * material, with one method for properties and one for attributes. The first mapping that reports
 * false stops the loop with an ApplicationException.
 */
using System;
using Daldarix.Exchange.Scene.Types.Materials.Look2;

namespace Daldarix.ImportExport.Look2MaterialUtility
{
    public static class Look2PropertyAttributeSynchronizer
    {
        public static void UpdateProperties(Look2MaterialData materialData)
        {
            foreach (var mapping in Look2ValueMappings.ValueMappings)
            {
                // A false result aborts the whole pass, and earlier mappings are not rolled back
                // here, so the material may be left partly updated.
                if (Look2ValueMappingApplicator.UpdateProperty(materialData, mapping) == false)
                {
                    throw new ApplicationException(
                        String.Format(
                            "Unable to update property for mapping {0}", mapping)
                        );
                }
            }
        }

        public static void UpdateAttributes(Look2MaterialData materialData)
        {
            foreach (var mapping in Look2ValueMappings.ValueMappings)
            {
                // Same stop-at-first-failure rule as UpdateProperties, with the failing mapping
                // named in the message.
                if (Look2ValueMappingApplicator.UpdateAttributes(materialData, mapping) == false)
                {
                    throw new ApplicationException(
                        String.Format(
                            "Unable to update attribute for mapping {0}", mapping)
                        );
                }
            }
        }
    }
}
