/*
 * Pairs a cut plane GUID with an Active flag, which starts true for new records.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ConfigurationCutPlaneRecord
    {
        public Guid CutPlaneGuid { get; set; }

        public bool Active { get; set; } = true;
    }
}
