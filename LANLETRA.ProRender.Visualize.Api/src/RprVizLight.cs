/*
 * Holds the scene's lights. Each light resolves its material and profile names into objects from
 * shared collections whenever its light data is set.
 */
using System.Collections.Generic;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Visualize.Extensions;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// A light and what its attributes name: the shader graph that holds its colour and intensity,
    /// and its light profile.
    /// </summary>
    public class RprVizLight : RprVizItem
    {
        public Light Light { get; private set; }
        public ShaderGraph ShaderGraph { get; private set; }
        public RprVizIesProfile IesProfile { get; private set; }

        private RprVizShaderGraphs ShaderGraphs { get; }
        private RprVizIesProfiles IesProfiles { get; }

        public RprVizLight(string name, Light light, RprVizShaderGraphs shaderGraphs, RprVizIesProfiles iesProfiles, IEventAggregator events) : base(name, events)
        {
            ShaderGraphs = shaderGraphs;
            IesProfiles = iesProfiles;
            // Update reads ShaderGraphs and IesProfiles, so both are assigned before it runs.
            Update(light);
        }

        public void Update(Light light)
        {
            Light = light;
            // Names are resolved only at this moment, so a shader graph or profile added later is
            // not picked up until the next Update.
            ShaderGraph = ShaderGraphs.Get(light.GetString(Light.LightMaterial));
            IesProfile = IesProfiles.Get(light.GetString(Light.LightIesProfile));
        }
    }

    /// <summary>
    /// The scene's lights by name.
    /// </summary>
    public class RprVizLights
    {
        private readonly Dictionary<string, RprVizLight> _lights = new Dictionary<string, RprVizLight>();

        public RprVizLights(IEventAggregator events)
        {
        }

        public IEnumerable<RprVizLight> Lights => _lights.Values;

        public void AddLight(RprVizLight light)
        {
            // Assigning through the indexer replaces any light of the same name instead of
            // throwing.
            _lights[light.Name] = light;
        }

        public void Dispose()
        {
            // Only the dictionary is cleared; nothing is done to the lights themselves.
            _lights.Clear();
        }
    }
}
