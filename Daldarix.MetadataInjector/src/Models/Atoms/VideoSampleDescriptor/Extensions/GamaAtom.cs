/*
 * Reads one 32-bit float gamma value from the start of the sample data and prints it on one padded
 * line.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    public class GamaAtom : BaseSampleAtom
    {
        public GamaAtom(RawAtom parent) : base(parent, "gama")
        {
        }

        public float Gamma { get; set; }

        protected override void ProcessSampleData(byte[] data)
        {
            var idx = 0;
            Gamma = data.ReadFloat32(ref idx);
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            // The F format uses the culture's default number of decimals, so 2.2 prints as "2.20"
            // under the invariant culture.
            sb.AppendLine($"{"Gamma:",-20}{Gamma:F}");
        }
    }
}
