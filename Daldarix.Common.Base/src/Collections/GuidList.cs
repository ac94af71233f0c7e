/*
 * A list of Guid values with a copying constructor, a Clone that builds a new list from the
 * current items, and an in-place replace.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
	[Serializable]
    public class GuidList : List<Guid>
    {
        // constructors
        public GuidList(IEnumerable<Guid> src)
        {
            AddRange(src);
        }

        public GuidList()
        {
        }

        // methods
        public object Clone()
        {
            return new GuidList(this);
        }

        /// <summary>
        /// Only the first occurrence of oldGuid is replaced; if none is found the list is
        /// unchanged.
        /// </summary>
        public void Replace(Guid oldGuid, Guid newGuid)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == oldGuid)
                {
                    this[i] = newGuid;
                    return;
                }
            }
        }
    }
}
