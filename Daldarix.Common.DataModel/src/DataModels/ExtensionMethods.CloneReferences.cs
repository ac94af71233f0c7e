using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// Points the clone's references at the clones the mapping holds for them: its data model
        /// properties, the items of its data model lists (which the clone's own Clone copied) and
        /// the hidden references the model rewrites itself. References not in the mapping stay.
        /// </summary>
        private static void RewriteReferences<MAPPING>(IBaseDataModel clone, ref MAPPING mapping)
            where MAPPING : IDictionary<IBaseDataModel, IBaseDataModel>
        {
            foreach (PropertyInfo property in clone.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length != 0 || property.GetGetMethod() == null)
                {
                    continue;
                }

                if (typeof(IBaseDataModel).IsAssignableFrom(property.PropertyType))
                {
                    var referent = (IBaseDataModel)property.GetValue(clone, null);
                    if (referent != null && property.GetSetMethod() != null && mapping.TryGetValue(referent, out var mapped))
                    {
                        property.SetValue(clone, mapped, null);
                    }
                }
                else if (IsDataModelSequence(property.PropertyType) && property.GetValue(clone, null) is IList list && !list.IsFixedSize)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] is IBaseDataModel item && mapping.TryGetValue(item, out var mappedItem))
                        {
                            list[i] = mappedItem;
                        }
                    }
                }
            }

            clone.RewriteHiddenReferences(mapping);
        }

        private static bool IsDataModelSequence(Type type)
        {
            return new[] { type }.Concat(type.GetInterfaces())
                .Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>) && typeof(IBaseDataModel).IsAssignableFrom(i.GetGenericArguments()[0]));
        }
    }
}
