/*
 * Pairs a time with a four-component value; for translation keys only X, Y and Z are written.
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfAnimationKeyframe
    {
        public float                            mTime;
        public Float4                           mValue;

        public GltfAnimationKeyframe()
        {
            mTime = 0;
        }
    }
}
