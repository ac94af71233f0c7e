/*
 * Lets callers name a property with a lambda instead of a string.
 */
using System;
using System.Linq.Expressions;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    public static class ChangerExtensions
    {
        /// <summary>
        /// Changes the property the lambda reads, e.g. () => dataModel.Name.
        /// </summary>
        public static void ChangeProperty<T>(this IChanger changer, IBaseDataModel dataModel, Expression<Func<T>> property, T newValue)
        {
            // The lambda's value is never read; only the name of the last member accessed is used.
            // So () => a.B.Name gives "Name", and a body that is not a member access, such as a
            // method call, throws InvalidCastException.
            changer.ChangeProperty(dataModel, ((MemberExpression)property.Body).Member.Name, newValue);
        }
    }
}
