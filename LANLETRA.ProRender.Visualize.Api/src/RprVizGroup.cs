using System.Collections.Generic;
using LANLETRA.ProRender.Framework.Events;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// Holds instances; its status and world transform pass on to them, so enabling the root group
    /// shows the whole scene.
    /// </summary>
    public class RprVizGroup : RprVizItem
    {
        private readonly List<RprVizInstance> _instances = new List<RprVizInstance>();

        public Group Group { get; }
        public IReadOnlyList<RprVizInstance> Instances => _instances;

        public RprVizGroup(string name, Group group, IEventAggregator events) : base(name, events)
        {
            Group = group;
        }

        /// <summary>
        /// Replaces the held instances; those left out leave the group. With update, the instances
        /// take the group's status and transform now.
        /// </summary>
        public void SetInstances(List<RprVizInstance> instances, bool update)
        {
            foreach (var instance in _instances.ToArray())
            {
                if (!instances.Contains(instance))
                {
                    RemoveInstance(instance);
                }
            }
            _instances.Clear();
            _instances.AddRange(instances);
            foreach (var instance in instances)
            {
                instance.SetGroup(this, update);
            }
        }

        public void AddInstance(RprVizInstance instance)
        {
            if (_instances.Contains(instance))
            {
                return;
            }
            _instances.Add(instance);
            instance.SetGroup(this);
        }

        public void RemoveInstance(RprVizInstance instance)
        {
            if (_instances.Remove(instance))
            {
                instance.SetGroup(null);
            }
        }

        public override void SetStatus(bool visible, bool enabled)
        {
            base.SetStatus(visible, enabled);
            foreach (var instance in _instances)
            {
                instance.SetStatus(visible, enabled);
            }
        }

        protected override void TransformChanged()
        {
            base.TransformChanged();
            foreach (var instance in _instances)
            {
                instance.UpdateTransform();
            }
        }
    }
}
