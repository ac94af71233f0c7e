/*
 * Holds an animation as a fixed list of channel sets sampled at a steady rate and answers lookups
 * by index or by time. A time lookup either snaps down to the sample at or before that time or
 * blends the two neighbouring samples. Plain channels are blended linearly and the three rotation
 * channels through quaternions. Of the asset-wrapper members, only Guid carries state; the events
 * and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.DataModel.DataModels
{
    public sealed class BakedAnimationData : IBakedAnimationData, IAssetWrapper
    {
        /// number of samples per second
        private readonly float samplesPerSecond;

        /// total samples
        private readonly int sampleCount;

        /// immutable list of channel sets
        private readonly List<IAnimationKeyframeChannelSet> samples;

        /// unique identifier assigned at construction.
        private readonly Guid guid = Guid.NewGuid();

        /// constructs the baked animation from a sequence of channel sets - each at an interval of 1 / samplesPerSecond
        public BakedAnimationData(IEnumerable<IAnimationKeyframeChannelSet> samples, float samplesPerSecond)
        {
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // the baked data; the count is cached once here.
            this.samples = samples.ToList();
            this.samplesPerSecond = samplesPerSecond;
            sampleCount = this.samples.Count();
        }

        /// total frames in the sample data
        public int SampleCount => sampleCount;

        /// frames per second that the data is baked/encoded in
        public float SamplesPerSecond => samplesPerSecond;

        /// returns the unique sample (without interpolation) at a given point in time
        public IAnimationKeyframeChannelSet GetSampleAtTime(float time)
        {
            // At 30 samples per second, time 0.5 gives index 15; negative times and times past the
            // end are clamped by GetSampleByIndex.
            int sampleIndex = (int)Math.Floor(time * samplesPerSecond);
            return GetSampleByIndex(sampleIndex);
        }

        /// returns the interpolated sample between samples at a given point in time
        public IAnimationKeyframeChannelSet GetSampleAtTimeInterpolated(float time)
        {
            int sampleIndex = (int)Math.Floor(time * samplesPerSecond);

            // These early returns hand back the stored sample object itself, while the blended
            // path below builds a new set.
            if (sampleIndex < 0 || time < float.Epsilon)
                return samples[0];

            if (sampleIndex >= sampleCount - 1)
                return samples[sampleCount - 1];

            // Fraction between neighbours: time 0.51 at 30 per second gives 15.3, so samples 15
            // and 16 are blended with t 0.3.
            float t = time * samplesPerSecond - sampleIndex;

            var sample0 = samples[sampleIndex];
            var sample1 = samples[sampleIndex + 1];

            var ret = new AnimationKeyframeChannelSet();
            // Plain channel ids come from sample0 only; one missing from sample1 reads as 0 there,
            // and one only in sample1 is dropped.
            var channelIds = sample0.GetChannelIds().Where(channelId => !channelId.StartsWith("Position-Rotate"));
            foreach (var channelId in channelIds)
            {
                float value0 = sample0.GetChannelValue(channelId);
                float value1 = sample1.GetChannelValue(channelId);

                float lerpValue = value0 + t * (value1 - value0);

                ret.SetChannelValue(channelId, lerpValue);
            }

            var translation = new Float3();
            // Rotation is blended only when sample0 has all three rotation channels; sample1 must
            // then have them too, or GetChannelData throws.
            if (sample0.ContainsChannelData("Position-RotateX") &&
                sample0.ContainsChannelData("Position-RotateY") && 
                sample0.ContainsChannelData("Position-RotateZ"))
            {
                var rotateX0 = sample0.GetChannelData("Position-RotateX");
                var rotateY0 = sample0.GetChannelData("Position-RotateY");
                var rotateZ0 = sample0.GetChannelData("Position-RotateZ");
                // Angles are passed in Z, X, Y order, and the decompose below returns them in that
                // same order, so each goes back to its own channel.
                var q0 = new Quaternion(Matrix34.Compose(Float3.Origin,
                    new Float3(1.0f, 1.0f, 1.0f), rotateZ0.Value, rotateX0.Value, rotateY0.Value));

                var rotateX1 = sample1.GetChannelData("Position-RotateX");
                var rotateY1 = sample1.GetChannelData("Position-RotateY");
                var rotateZ1 = sample1.GetChannelData("Position-RotateZ");
                var q1 = new Quaternion(Matrix34.Compose(Float3.Origin,
                    new Float3(1.0f, 1.0f, 1.0f), rotateZ1.Value, rotateX1.Value, rotateY1.Value));

                // Blending as quaternions keeps the three angles interpolated as one rotation
                // instead of channel by channel.
                var qInterpolated = Quaternion.SlerpCloseAngle(q0, q1, t);
                Float3 scale, eInterpolated;
                float eInterpolatedZ;
                Matrix34.Decompose(qInterpolated.ToMatrix34(), out translation, out scale, out eInterpolatedZ,
                    out eInterpolated.x, out eInterpolated.y);
                ret.SetChannelValue("Position-RotateX", eInterpolated.x);
                ret.SetChannelValue("Position-RotateY", eInterpolated.y);
                ret.SetChannelValue("Position-RotateZ", eInterpolatedZ);
            }

            return ret;
        }


        /// returns the sample given by a sample index || 0 <= sampleIndex < sampleCount
        public IAnimationKeyframeChannelSet GetSampleByIndex(int sampleIndex)
        {
            // Out-of-range indices are clamped: -5 gives sample 0 and sampleCount gives the last
            // sample.
            return samples[MathHelpers.Clamp(sampleIndex, 0, sampleCount - 1)];
        }

        // IAssetWrapper Methods
        public event EventHandler AssetUpdated
        {
            // Handlers are discarded and these events are never raised.
            add { }
            remove { }
        }

        public event EventHandler AssetDisposed
        {
            add { }
            remove { }
        }

        public Guid Guid { get { return guid; } }

        public void Dispose()
        {
            // do nothing
        }
    }
}
