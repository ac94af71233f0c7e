/*
 * Plain data holders that pair a display name with a texture mapping mode or a UV mode, plus a
 * support flag that starts as true.
 */
using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.AppFramework.Modes
{
    [Obfuscation(Exclude = true)]
    public class TextureMappingMode
    {
        public string Name { get; set; }

        public MappingModes Mode { get; set; }

        public bool IsSupported { get; set; } = true;
    }

    public class UvMappingMode
    {
        public string Name { get; set; }

        public UvMode Mode { get; set; }

        public bool IsSupported { get; set; } = true;
    }
}
