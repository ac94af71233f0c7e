namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Utility class for managing navigation to and from Look2 attribute/value hierarchy objects via key-based paths.
    /// </summary>
    public static class Look2ValuePathResolver
    {
        /// <summary>
        /// Retrieves a valid Look2ValueData object based on supplied root attribute and value path.
        /// </summary>
        /// <param name="rootAttributeData">The root attribute to begin search recursion from.</param>
        /// <param name="valuePath">Valid value name hierarchy as a "path" to retrieve value data for.</param>
        /// <returns>Look2ValueData object based on matched path, null if no matching object found.</returns>
        public static Look2ValueData GetValueData(Look2AttributeData rootAttributeData, IEnumerable<string> valuePath)
        {
            // Is there anything to work with?
            if (rootAttributeData == null)
            {
                return null;
            }

            // Is value path supplied valid?
            if (valuePath == null)
            {
                // A null path throws, whereas a null root returns null; callers may pass a missing
                // subtree but not a missing path.
                throw new System.ArgumentNullException();
            }

            // Parse path and attempt to find match in attribute/value tree...
            string nextPathSegment = valuePath.FirstOrDefault();
            // The first path segment must equal this node's name before any descent, so paths
            // start at the root name, e.g. {"Material", "Texture", "flipv"}.
            if (nextPathSegment != null && nextPathSegment.Equals(rootAttributeData.Name))
            {
                // Iterate through part of valuePath that is relevant to children/descendents of current rootAttributeData...
                if (valuePath.Count() < 2)
                {
                    // There's no way to have a valid rootAttributeData path that is less than two path segments in length...
                    return null;
                }

                // Iterate all nested attributes within rootAttributeData recursively until all relevant path segments are consumed...
                IEnumerable<string> childValuePath = valuePath.Skip(1);
                int remainingSegments = childValuePath.Count();
                // With two or more segments left, the next one names a child attribute; the first
                // child that resolves the path wins.
                if (remainingSegments > 1)
                {
                    foreach (Look2AttributeData attributeData in rootAttributeData.Attributes)
                    {
                        Look2ValueData matchingValueData = GetValueData(attributeData, childValuePath);
                        if (matchingValueData != null)
                        {
                            return matchingValueData;
                        }
                    }
                }
                else if (remainingSegments == 1)
                {
                    // Dealing with a value node (i.e. Surface.Material.DiffuseColor), which is a leaf node...
                    return rootAttributeData.Values.Where((value) => { return value.Name.Equals(childValuePath.First()); }).FirstOrDefault();
                }                
            }

            return null;
        }

        /// <summary>
        /// Sets valid Look2ValueData object based on supplied root attribute and value path.
        /// </summary>
        /// <param name="rootAttributeData">The root attribute to begin search recursion from.</param>
        /// <param name="valueData">The value data to set for hierarchy and path specified.</param>
        /// <param name="parentAttributePath">Valid value name hierarchy as a "path" to retrieve value data for. This path is not inclusive of target value name.</param>
        /// <returns>True if path is valid and matching value was set property, false otherwise.</returns>
        public static bool SetValueData(Look2AttributeData rootAttributeData, Look2ValueData valueData, IEnumerable<string> parentAttributePath)
        {
            // Is there anything to work with?
            if (rootAttributeData == null)
            {
                return false;
            }

            // Is value path supplied valid?
            if (valueData == null || parentAttributePath == null)
            {
                throw new System.ArgumentNullException();
            }

            // Parse path and attempt to find match in attribute/value tree...
            string nextPathSegment = parentAttributePath.FirstOrDefault();
            if (nextPathSegment != null && nextPathSegment.Equals(rootAttributeData.Name))
            {
                // Iterate through part of valuePath that is relevant to children/descendents of current rootAttributeData...
                IEnumerable<string> childValuePath = parentAttributePath.Skip(1);
                int remainingSegments = childValuePath.Count();
                // When segments remain, the search continues into child attributes and the first
                // child that accepts the value stops it.
                if (remainingSegments > 0)
                {
                    // Iterate all nested attributes within rootAttributeData recursively until all relevant path segments are consumed...
                    foreach (Look2AttributeData childAttributeData in rootAttributeData.Attributes)
                    {
                        if (SetValueData(childAttributeData, valueData, childValuePath))
                        {
                            return true;
                        }
                    }
                }
                else if (remainingSegments == 0)
                {
                    // We have found the correct parent...
                    Look2ValueData existingValueData = rootAttributeData.Values.Where((value) => { return value.Name.Equals(valueData.Name); }).FirstOrDefault();
                    // An existing value with the same name is replaced, so a parent never holds
                    // two values with one name through this method; the new value goes last in
                    // Values.
                    if (existingValueData != null)
                    {
                        // Remove existing value data node from parent attribute...
                        rootAttributeData.Values.Remove(existingValueData);
                    }

                    // Add new value data to hierarchy...
                    rootAttributeData.Values.Add(valueData);
                    return true;
                }
            }

            return false;
        }    
    }
}
