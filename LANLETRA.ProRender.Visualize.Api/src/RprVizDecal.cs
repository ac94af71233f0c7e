using System.Collections.Generic;
using LANLETRA.ProRender.Framework.Events;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// A decal item: its bounds and faces, its material, and the shaders its projection
    /// references name.
    /// </summary>
    public class RprVizDecal : RprVizItem
    {
        public Decal Decal { get; private set; }
        public RprVizShader ProjectionShader { get; private set; }
        public RprVizShader CoordinateProjectionShader { get; private set; }

        private RprVizShaders Shaders { get; }

        public RprVizDecal(string name, Decal decal, RprVizShaders shaders, RprVizMaterials materials, IEventAggregator events) : base(name, events)
        {
            Shaders = shaders;
            Update(decal);
        }

        public void Update(Decal decal)
        {
            Decal = decal;
            ProjectionShader = Shaders.Get(decal.ProjectionReference);
            CoordinateProjectionShader = Shaders.Get(decal.CoordinateProjectionReference);
        }
    }

    /// <summary>
    /// The scene's decals, and for each target mesh instance the decals applied to it.
    /// </summary>
    public class RprVizDecals
    {
        private readonly Dictionary<string, RprVizDecal> _decals = new Dictionary<string, RprVizDecal>();
        private readonly Dictionary<string, HashSet<string>> _targets = new Dictionary<string, HashSet<string>>();

        public RprVizDecals(IEventAggregator events)
        {
        }

        public void AddDecal(RprVizDecal decal)
        {
            _decals[decal.Name] = decal;
        }

        /// <summary>
        /// Sets the decals applied to the target; names of no known decal are dropped.
        /// </summary>
        public void ApplyToTarget(string targetName, HashSet<string> decalNames)
        {
            var applied = new HashSet<string>();
            foreach (var name in decalNames)
            {
                if (_decals.ContainsKey(name))
                {
                    applied.Add(name);
                }
            }
            _targets[targetName] = applied;
        }

        public void Dispose()
        {
            _decals.Clear();
            _targets.Clear();
        }
    }
}
