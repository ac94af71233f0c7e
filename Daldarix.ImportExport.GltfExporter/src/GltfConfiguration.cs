/*
 * A named set of root nodes plus per-scene-node override records, named Default until changed.
 */
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using System.Collections.Generic;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfConfiguration
    {
        public string mName;
        public List<GltfNode> mRoots;
        public Dictionary<SceneNode,ConfigurationRecordData> mOverrides;

        public GltfConfiguration()
        {
            mName = "Default";
            mRoots = new List<GltfNode>();
            mOverrides = new Dictionary<SceneNode, ConfigurationRecordData>();
        }

        /// <summary>
        /// Returns the override stored for node, or null when it has none; a null node throws
        /// ArgumentNullException from ContainsKey.
        /// </summary>
        public ConfigurationRecordData GetOverride( SceneNode node )
        {
            ConfigurationRecordData result = null;
            if (mOverrides.ContainsKey(node))
            {
                result = mOverrides[node];
            }
            return result;
        }
    }
}
