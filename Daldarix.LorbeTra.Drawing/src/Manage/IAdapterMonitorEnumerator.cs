/*
 * Declares one query that returns a list of System.Drawing rectangles; there are no other members
 * and no call order to keep.
 */
namespace Daldarix.LorbeTra.Drawing.Manage {
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IAdapterMonitorEnumerator {
        IList<Rectangle> GetAdapterAreas();
    }
}
