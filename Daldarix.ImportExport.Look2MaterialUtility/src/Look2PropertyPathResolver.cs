namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Utility class for managing navigation to and from Look2 attribute/value hierarchy objects via property-based paths.
    /// </summary>
    public static class Look2PropertyPathResolver
    {
        /// <summary>
        /// Empty object array constant.
        /// </summary>
        private static readonly object[] emptyObjectArray = new object[0];

        /// <summary>
        /// Retrieves a property info object based on supplied root type and valid TYPED property path.
        /// </summary>
        /// <example>
        /// Look2PropertyPathResolver.GetPropertyInfo(materialData.GetType(), {"EmissiveTextureData", "FlipSourceVCoordinates"});
        /// </example>
        public static PropertyInfo GetPropertyInfo(Type type, IEnumerable<string> valuePath)
        {
            // Null means some segment did not resolve to a property; an empty path makes Last
            // throw instead.
            IEnumerable<PropertyInfo> propertyInfoStack = GetPropertyInfoStack(type, valuePath);
            if (propertyInfoStack != null)
            {
                return propertyInfoStack.Last();
            }

            return null;
        }

        /// <summary>
        /// Retrieves an enumerable list of PropertyInfo objects based on supplied root type and valid TYPED property path.
        /// </summary>
        /// <param name="type">Properties root object ultimate object type</param>
        /// <param name="valuePath">Assumes supplied paths are strongly typed valid properties.</param>
        /// <returns>Collection of PropertyInfo objects which each represent a hierarchy navigated along value path.</returns>
        public static IEnumerable<PropertyInfo> GetPropertyInfoStack(Type type, IEnumerable<string> valuePath)
        {
            // Is value path supplied valid?
            if (valuePath == null)
            {
                throw new System.ArgumentNullException();
            }

            // Parse path and attempt to find match in object tree using .NET reflection package...
            int propertyStackDepth = valuePath.Count();
            // One PropertyInfo per segment; each lookup runs on the type of the property before
            // it, not on runtime values.
            PropertyInfo[] propertyInfoStack = new PropertyInfo[propertyStackDepth];
            Type currentType = type;
            for (int index = 0; index < propertyStackDepth; index++)
            {
                string propertyName = valuePath.ElementAt(index);
                // GetProperty finds only public properties and throws AmbiguousMatchException when
                // more than one matches the name.
                PropertyInfo propertyInfo = currentType.GetProperty(propertyName);
                if (propertyInfo == null)
                {
                    // Missing type property...
                    return null;
                }

                propertyInfoStack[index] = propertyInfo;
                currentType = propertyInfo.PropertyType;
            }

            return propertyInfoStack;
        }

        /// <summary>
        /// Retrieves the value of a given property path on an object via .NET reflection.
        /// </summary>
        /// <param name="obj">Object instance to target property value on.</param>
        /// <param name="valuePath">Assumes supplied paths are strongly typed valid properties.</param>
        /// <returns>Value of specified object property, null otherwise.</returns>
        public static object GetPropertyValue(object obj, IEnumerable<string> valuePath)
        {
            // Is value path supplied valid?
            IEnumerable<PropertyInfo> propertyInfoStack = GetPropertyInfoStack(obj.GetType(), valuePath);
            if (propertyInfoStack == null)
            {
                // Nothing to work with...
                return null;
            }

            object currentObj = obj;
            // Every property except the last is followed; the last is read from whatever object
            // the walk reached.
            for (int index = 0; index < propertyInfoStack.Count() - 1; index++)
            {
                // Traverse value path...
                PropertyInfo memberPropertyInfo = propertyInfoStack.ElementAt(index);
                object memberPropertyInstance = memberPropertyInfo.GetValue(currentObj, emptyObjectArray);
                // A null intermediate object returns null, so the caller cannot tell it apart from
                // a property whose value is null.
                if (memberPropertyInstance == null)
                {
                    return null;
                }

                currentObj = memberPropertyInstance;
            }

            // Return value for last property in stack...
            return propertyInfoStack.Last().GetValue(currentObj, emptyObjectArray);
        }

        /// <summary>
        /// Set the value of a given property path on an object via .NET reflection.
        /// </summary>
        /// <param name="obj">Object of type to build property call stack from.</param>
        /// <param name="value">Value to set on property path.</param>
        /// <param name="valuePath">Assumes supplied paths are strongly typed valid properties.</param>
        /// <param name="buildMissingProperties">Construct missing properties in traversed call stack if true, abort otherwise.</param>
        /// <returns>True if value path is valid and value successfully set, false if non-values is identified.</returns>
        public static bool SetPropertyValue(object obj, object value, IEnumerable<string> valuePath, bool buildMissingProperties)
        {
            // Is value path supplied valid?
            IEnumerable<PropertyInfo> propertyInfoStack = GetPropertyInfoStack(obj.GetType(), valuePath);
            if (propertyInfoStack == null)
            {
                // Nothing to work with...
                return false;
            }

            object currentObj = obj;
            for (int index = 0; index < propertyInfoStack.Count() - 1; index++)
            {
                // Traverse value path...
                PropertyInfo memberPropertyInfo = propertyInfoStack.ElementAt(index);
                // Intermediate objects are walked as they stand; a null one is built only when
                // buildMissingProperties is true.
                object memberPropertyInstance = memberPropertyInfo.GetValue(currentObj, emptyObjectArray);
                if (memberPropertyInstance == null)
                {
                    if (buildMissingProperties)
                    {
                        // Build property instance on the fly...
                        object newPropertyInstance = Activator.CreateInstance(memberPropertyInfo.PropertyType);
                        memberPropertyInfo.SetValue(currentObj, newPropertyInstance, emptyObjectArray);
                        currentObj = newPropertyInstance;
                    }
                    else
                    {
                        // Run away from me...
                        return false;
                    }
                }
                else
                {
                    currentObj = memberPropertyInstance;
                }             
            }

            // Set value for last property in stack...
            PropertyInfo endMemberPropertyInfo = propertyInfoStack.Last();
            // The value must be assignable to the final property type; otherwise SetValue throws
            // instead of this returning false.
            endMemberPropertyInfo.SetValue(currentObj, value, emptyObjectArray);

            return true;
        }
    }
}
