/*
 * Per-model entry in a configuration: the model GUID, a visibility flag starting true, and opacity
 * starting at 1.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ConfigurationModelRecord
    {
        public Guid ModelGuid { get; set; }

        public bool ModelVisible { get; set; } = true;

        public float ModelVisibleOpacity { get; set; } = 1.0f;
    }
}
