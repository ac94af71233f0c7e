// Stand-in for the ProRender framework's image filters and post effects (LANLETRA.ProRender.Framework.Data.FiltersData, PostEffectsData, DenoiserType).
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Framework.Data
{
    public enum DenoiserType
    {
        Disabled,
        Enabled
    }

    public class FiltersData : DataObject
    {
        public FiltersData()
        {
        }

        /// <summary>
        /// A copy of other, or the defaults when other is null.
        /// </summary>
        public FiltersData(FiltersData other)
        {
            if (other == null) return;
            Denoiser = other.Denoiser.CopyAs<DenoiserData>();
            ToneMapper = other.ToneMapper.CopyAs<ToneMapperData>();
            Bloom = other.Bloom.CopyAs<BloomData>();
        }

        public DenoiserData Denoiser { get; set; } = new DenoiserData();
        public ToneMapperData ToneMapper { get; set; } = new ToneMapperData();
        public BloomData Bloom { get; set; } = new BloomData();
    }

    public class DenoiserData : DataObject
    {
        public DenoiserType State { get; set; }
        public int StartIteration { get; set; }
    }

    public class ToneMapperData : DataObject
    {
        public bool Enabled { get; set; }
        public bool GeometryOnly { get; set; }
        public float FocalLength { get; set; }
        public float Saturation { get; set; }
        public float Vignette { get; set; }
        public float Exposure { get; set; }
        public Color WhitePoint { get; set; }
        public float Darken { get; set; }
        public float Lighten { get; set; }
        public uint Iso { get; set; }
        public float FStop { get; set; }
    }

    public class BloomData : DataObject
    {
        public bool Enabled { get; set; }
        public float Radius { get; set; }
        public float Threshold { get; set; }
        public float Weight { get; set; }
    }

    public class PostEffectsData : DataObject
    {
        public PostEffectsData()
        {
        }

        /// <summary>
        /// A copy of other, or the defaults when other is null.
        /// </summary>
        public PostEffectsData(PostEffectsData other)
        {
            if (other == null) return;
            GammaCorrection = other.GammaCorrection.CopyAs<GammaCorrectionData>();
        }

        public GammaCorrectionData GammaCorrection { get; set; } = new GammaCorrectionData();
    }

    public class GammaCorrectionData : DataObject
    {
        public double DisplayGamma { get; set; }
    }
}
