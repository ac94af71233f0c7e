/*
 * Treats two data models as equal when their Guid values match, whatever the instances are, so
 * hashed collections and distinct checks match models by identity value.
 */
namespace Daldarix.Common.DataModel.Base
{
    using System.Collections.Generic;

    using Daldarix.Common.DataModel.DataModels;

    public class DataModelGuidEqualityComparer<T> : EqualityComparer<T>
        where T : class, IBaseDataModel
    {
        public override bool Equals(T x, T y)
        {
            // Two nulls count as equal, and a null never equals a non-null model.
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.Guid.Equals(y.Guid);
        }

        public override int GetHashCode(T obj)
        {
            if (obj == null)
            {
                // Null hashes to 0, consistent with Equals treating two nulls as equal.
                return 0;
            }

            return obj.Guid.GetHashCode();
        }
    }
}
