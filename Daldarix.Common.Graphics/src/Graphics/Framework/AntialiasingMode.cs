/*
 * Two integer settings with no behaviour of their own: a sample count and a quality level.
 */
using Daldarix.Common.Base.Types;

// ReSharper disable once CheckNamespace
namespace Daldarix.Common.Graphics.Framework
{
    public class AntialiasingMode
    {
        public int SampleCount { get; set; }

        public int QualityLevel { get; set; }
    }
}
