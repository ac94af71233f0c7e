/*
 * Named attribute set whose Attached list of names starts empty and is filled in place.
 */
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class Group : AttributeSet
    {
        public List<string> Attached { get; protected set; }

        public Group()
        {
            Attached = new List<string>();
        }
    }
}
