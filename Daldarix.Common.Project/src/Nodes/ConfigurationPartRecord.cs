/*
 * Settings one configuration applies to a part: visibility and opacity, a material given by GUID,
 * and shadow catcher values. Both Do flags and visibility start true, opacity and catcher
 * intensity start at 1, and the rest start false, zero or empty.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ConfigurationPartRecord
    {
        public Guid PartGuid { get; set; }

        public bool DoConfigureVisibility { get; set; } = true;

        public bool PartVisible { get; set; } = true;

        public float PartVisibleOpacity { get; set; } = 1.0f;

        public bool DoConfigureMaterial { get; set; } = true;

        public Guid PartMaterial { get; set; }

        public bool ShadowCatcherEnabled { get; set; }

        public float ShadowCatcherIntensity { get; set; } = 1.0f;

        public float ShadowCatcherReflection { get; set; }

        public float ShadowCatcherRoughness { get; set; }
    }
}
