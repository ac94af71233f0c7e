/*
 * Keeps the last published floor data together with the raw shadow and reflection switches and
 * levels across option updates. Each Update works on a copy of the data, applies whichever options
 * are present, and swaps the copy in only when it differs, so subscribers get one event per real
 * change.
 */
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Visualize.Extensions;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// Translates the ground options into FloorData and publishes FloorDataChanged only when the
    /// result differs from the last published data.
    /// </summary>
    public class RprVizFloor
    {
        const string EnvEnableGroundShadow = "env_enableGroundShadow";
        const string EnvShadowIntensity = "env_shadowIntensity";
        const string EnvEnableReflection = "env_enableReflection";
        const string EnvReflectivity = "env_reflectivity";
        const string EnvGroundReflectionRoughness = "env_GroundReflectionRoughness";

        FloorData _data;
        /// <summary>
        /// Both switches start enabled, but the levels start at 0, so the first output still has
        /// zero intensity until a level arrives.
        /// </summary>
        bool _shadowEnabled = true;
        bool _reflectionEnabled = true;
        /// <summary>
        /// The raw levels are kept apart from the data so that re-enabling restores them. For
        /// example, a level of 0.7 becomes 0 when disabled and 0.7 again when re-enabled.
        /// </summary>
        float _shadowIntensity;
        float _reflectivity;

        IEventAggregator Events { get; set; }

        public RprVizFloor(IEventAggregator events)
        {
            Events = events;
            _data = new FloorData();
        }

        /// <summary>
        /// Options absent from an update keep their previous values; a disabled shadow or
        /// reflection has intensity 0.
        /// </summary>
        public void Update(Options options)
        {
            // Working on a copy leaves _data untouched for the comparison below.
            var newData = _data.CopyAs<FloorData>();

            if (options.HasEntry(EnvEnableGroundShadow)) _shadowEnabled = options.GetBool(EnvEnableGroundShadow);
            if (options.HasEntry(EnvShadowIntensity)) _shadowIntensity = options.GetFloat(EnvShadowIntensity);
            if (options.HasEntry(EnvEnableReflection)) _reflectionEnabled = options.GetBool(EnvEnableReflection);
            if (options.HasEntry(EnvReflectivity)) _reflectivity = options.GetFloat(EnvReflectivity);
            // Roughness goes straight into the data and has no switch of its own.
            if (options.HasEntry(EnvGroundReflectionRoughness)) newData.ReflectionRoughness = options.GetFloat(EnvGroundReflectionRoughness);

            newData.ShadowIntensity = _shadowEnabled ? _shadowIntensity : 0f;
            newData.ReflectionIntensity = _reflectionEnabled ? _reflectivity : 0f;

            if (newData.Equals(_data))
            {
                return;
            }

            _data = newData;

            // _data is assigned before publishing, so the event carries the newly stored instance.
            Events.Publish(new FloorDataChanged(_data));
        }
    }
}
