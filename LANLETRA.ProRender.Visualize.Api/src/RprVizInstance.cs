using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// Places an item in the scene: its transform is relative to the group that holds it, and
    /// its material, attributes and status pass on to the item.
    /// </summary>
    public class RprVizInstance
    {
        public string Name { get; }
        public RprVizItem Item { get; private set; }
        public string ItemName => Item?.Name;
        public RprVizMaterial Material { get; private set; }
        public AttributeSet Attributes { get; private set; }
        public Matrix Transform { get; private set; } = Matrix.Identity;
        public RprVizGroup Group { get; private set; }

        private bool _visible;
        private bool _enabled;

        public RprVizInstance(string name, RprVizItem item, RprVizMaterial material)
        {
            Name = name;
            Item = item;
            SetMaterial(material);
        }

        /// <summary>
        /// Places the item of another instance again.
        /// </summary>
        public RprVizInstance(string name, RprVizInstance instance, RprVizMaterial material)
            : this(name, instance.Item, material)
        {
        }

        public Matrix WorldTransform => Group != null ? Transform * Group.WorldTransform : Transform;

        public void SetItem(RprVizItem item)
        {
            if (item == Item)
            {
                return;
            }
            Item = item;
            if (Item == null)
            {
                return;
            }
            Item.SetMaterial(Material);
            if (Attributes != null)
            {
                Item.SetAttributes(Attributes);
            }
            Item.SetStatus(_visible, _enabled);
            Item.SetTransform(WorldTransform);
        }

        public void SetMaterial(RprVizMaterial material)
        {
            Material = material;
            Item?.SetMaterial(material);
        }

        public void SetAttributes(AttributeSet attributes)
        {
            Attributes = attributes;
            Item?.SetAttributes(attributes);
        }

        public void DeleteAttribute(string name)
        {
            Item?.DeleteAttribute(name);
        }

        public void SetStatus(bool visible, bool enabled)
        {
            _visible = visible;
            _enabled = enabled;
            Item?.SetStatus(visible, enabled);
        }

        public void SetTransform(Matrix34 transform)
        {
            Transform = Matrix.FromViz(transform);
            UpdateTransform();
        }

        public void SetMotion(MotionData motion)
        {
            Item?.SetMotion(motion);
        }

        /// <summary>
        /// Joins a group (or leaves it with null); with update it takes the group's status and
        /// transform now.
        /// </summary>
        public void SetGroup(RprVizGroup group, bool update = true)
        {
            Group = group;
            if (!update)
            {
                return;
            }
            if (group != null)
            {
                SetStatus(group.Visible, group.Enabled);
            }
            else
            {
                SetStatus(false, false);
            }
            UpdateTransform();
        }

        public void UpdateTransform()
        {
            Item?.SetTransform(WorldTransform);
        }

        /// <summary>
        /// Leaves its group and tells the item that this placement is gone.
        /// </summary>
        public void Delete()
        {
            Group?.RemoveInstance(this);
            Item?.InstanceDeleted();
        }
    }
}
