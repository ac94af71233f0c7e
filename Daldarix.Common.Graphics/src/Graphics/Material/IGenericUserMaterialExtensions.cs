/*
 * Finds and resolves named parameters on any IGenericUserMaterial through its
 * MaterialParameterItemList. FindMaterialParameterItem looks up an entry by name, texture GUID or
 * value, and skips entries whose value is null. ResolveValue is run once per definition attribute,
 * as from DsPbrMaterial.CopyDefaultsToMaterialParameters. It adds missing entries from definition
 * defaults, follows referenced parameters on DsPbr materials, and can carry over values another
 * material changed from its own defaults.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;

namespace Daldarix.Common.Graphics.Material
{
    public static class IGenericUserMaterialExtensions
    {
        /// <summary>
        /// The identifier's runtime type picks the lookup: a string matches names, a Guid matches
        /// texture references, and anything else is compared against the stored values. Entries
        /// with a null value are never returned.
        /// </summary>
        public static MaterialParameterItem FindMaterialParameterItem(this IGenericUserMaterial material, object identifier)
        {
            var name = identifier as string;
            if (name != null)
            {
                // The name match ignores case, so "Albedo" finds an entry stored as "albedo".
                var item = material.MaterialParameterItemList.FirstOrDefault(listItem => listItem.ParameterValue != null
#pragma warning disable CA1310 // Specify StringComparison for correctness
#pragma warning disable SCS0002 // Should use StringComparison for comparison
                    && listItem.ParameterName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
#pragma warning restore SCS0002 // Should use StringComparison for comparison
#pragma warning restore CA1310 // Specify StringComparison for correctness
                // On MDL materials, a case-only mismatch renames the stored entry to the caller's
                // spelling. A lookup of "basecolor" turns "BaseColor" into "basecolor" for later
                // exact-case comparisons.
                if (material is GenericMdlMaterial && item != null && !item.ParameterName.Equals(name))
                {
                    item.ParameterName = name;
                }
                return item;
            }

            // A Guid finds the first entry that uses that texture reference.
            if (identifier is Guid)
            {
                var guid = (Guid)identifier;
                return material.MaterialParameterItemList.FirstOrDefault(listItem => listItem.ParameterValue != null &&
                    listItem.TextureReferenceGuid.Equals(guid));
            }

            // Any other identifier is matched with the stored value's Equals, so a boxed 1f finds
            // the first float entry equal to 1.
            return material.MaterialParameterItemList.FirstOrDefault(listItem => listItem.ParameterValue != null
                && listItem.ParameterValue.Equals(identifier));
        }


        public static void ResolveValue(this IGenericUserMaterial genericUserMaterial, IGenericMaterialDefinitionInfo materialDefinitionInfo,
            System.Collections.Generic.KeyValuePair<string, GenericMaterialParameterAttributeEntry> attribute, DsPbrMaterial materialToCopy = null)
        {
            var matParameterItem = genericUserMaterial.FindMaterialParameterItem(attribute.Key);
            // A missing entry starts from the attribute's default value.
            if (matParameterItem == null)  //if parameter does not exist in Material Parameter List copy it over
            {
                var value = attribute.Value.Value;
                if (genericUserMaterial is DsPbrMaterial dsPbrMaterial)
                {
                    // Some DsPbr parameters take their starting value from another parameter in
                    // the same definition. That one is resolved first, recursively, so it is in
                    // the list before its value is read.
                    string refParam = DsPbrMaterialDefinitionParser.GetRefParameterFromMaterialIdAndParameterId(dsPbrMaterial.MaterialSubType, attribute.Key);
                    if (!string.IsNullOrEmpty(refParam))
                    {
                        genericUserMaterial.ResolveValue(materialDefinitionInfo, new System.Collections.Generic.KeyValuePair<string, GenericMaterialParameterAttributeEntry>(refParam, materialDefinitionInfo.GenericMaterialAttributeSet.Attributes[refParam]), materialToCopy);
                        value = genericUserMaterial.FindMaterialParameterItem(refParam).ParameterValue;
                    }
                }

                // Cloneable defaults are cloned so the new entry does not share an object with the
                // definition's attribute.
                if (value is ICloneable cloneable)
                {
                    value = cloneable.Clone();
                }

                matParameterItem = new MaterialParameterItem(attribute.Key, value);
                //fill material with parameters from parent material/mix/previous material
                var matParam = materialToCopy != null ? materialToCopy.FindMaterialParameterItem(attribute.Key) : null;
                if (matParam != null)
                {
                    // For the "generic" subtype, any value found on materialToCopy is taken as it
                    // is.
                    if (genericUserMaterial is DsPbrMaterial dsPbrMat && dsPbrMat.MaterialSubType == "generic")
                    {
                        matParameterItem.ParameterValue = matParam.ParameterValue;
                    }
                    else if (!attribute.Value.IsHidden &&
                        !materialToCopy.MaterialDefinitionInfo.GenericMaterialAttributeSet.Attributes[attribute.Key].Value.Equals(matParam.ParameterValue))
                    {
                        matParameterItem.ParameterValue = matParam.ParameterValue;
                    }
                }
                genericUserMaterial.MaterialParameterItemList.Add(matParameterItem);
            }
            else if (!attribute.Value.Value.GetType().IsAssignableFrom(matParameterItem.ParameterValue.GetType()))
            {
                matParameterItem.ParameterValue = attribute.Value.Value;
            }
        }
    }
}
