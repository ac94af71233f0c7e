using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Maths;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// A named scene object that instances place: it takes their material, status, world transform
    /// and motion; kinds that use attributes read them in SetAttributes.
    /// </summary>
    public class RprVizItem
    {
        public string Name { get; }
        public RprVizMaterial Material { get; private set; }
        public bool Visible { get; private set; }
        public bool Enabled { get; private set; }

        /// <summary>
        /// Shown only while both visible and enabled.
        /// </summary>
        public bool Active => Visible && Enabled;

        public Matrix WorldTransform { get; private set; } = Matrix.Identity;
        public MotionData WorldMotion { get; private set; }

        protected IEventAggregator Events { get; }

        public RprVizItem(string name, IEventAggregator events)
        {
            Name = name;
            Events = events;
        }

        public virtual void SetStatus(bool visible, bool enabled)
        {
            Visible = visible;
            Enabled = enabled;
        }

        /// <summary>
        /// The item registers with its material, which tells it of every change.
        /// </summary>
        public virtual void SetMaterial(RprVizMaterial material)
        {
            Material?.UnregisterItem(this);
            Material = material;
            Material?.RegisterItem(this);
        }

        public virtual void UpdateMaterial()
        {
        }

        public virtual void SetAttributes(AttributeSet attributes)
        {
        }

        public virtual void DeleteAttribute(string name)
        {
        }

        public void SetTransform(Matrix transform)
        {
            WorldTransform = transform;
            TransformChanged();
        }

        public void SetMotion(MotionData motion)
        {
            WorldMotion = motion;
            MotionChanged();
        }

        /// <summary>
        /// Returns whether the item is gone; the base releases its material.
        /// </summary>
        public virtual bool Delete()
        {
            Material?.UnregisterItem(this);
            return true;
        }

        /// <summary>
        /// Called when an instance that placed this item is deleted.
        /// </summary>
        public virtual void InstanceDeleted()
        {
        }

        protected virtual void TransformChanged()
        {
        }

        protected virtual void MotionChanged()
        {
        }
    }
}
