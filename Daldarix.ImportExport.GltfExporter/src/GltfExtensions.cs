/*
 * Defines an abstract named extension base whose default Clone returns null, plus a static holder
 * for a byte array.
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public abstract class GltfExtension
    {
        public abstract string mName { get; }

        public virtual GltfExtension Clone()
        {
            return null;
        }
    }

    public class GltfFlakes
    {
        public static byte[] flakesData = null;
    }
}
