/*
 * Places one named instance of a shared mesh in the renderer and keeps the renderer in step with
 * this item's state. The constructor creates the renderer instance at once. Status, material,
 * transform and motion changes are forwarded to the model system for the shape group of this name,
 * provided the renderer is initialized. Two string-array attributes list decal instance names and
 * disabled decal names, and any change to either recomputes the decal meshes applied to this
 * target. An optional projector shader adds UV projection data to transform updates, which then
 * also re-apply the material.
 */
using System.Collections.Generic;
using System.Linq;
using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Extensions;
using LANLETRA.ProRender.Framework.Maths;
using LANLETRA.ProRender.Visualize.Extensions;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizMeshInstance : RprVizItem
    {
        /// <summary>
        /// Attribute keys; each one holds an array of instance names.
        /// </summary>
        private const string DecalsAttribute = "decals";
        private const string DisabledDecalsAttribute = "disabled_decals";

        private RprRenderer Renderer { get; }
        private RprVizMesh Mesh { get; }
        protected RprVizDecals Decals { get; }
        protected Dictionary<string, RprVizInstance> Instances { get; }

        /// <summary>
        /// The lists start empty so decals can be recomputed before any attribute arrives.
        /// </summary>
        private string[] _decalInstanceNames = new string[] { };
        private string[] _disabledDecalInstanceNames = new string[] { };

        public RprVizMeshInstance(string name, RprVizMesh mesh, RprRenderer renderer, RprVizDecals decals, Dictionary<string, RprVizInstance> instances, IEventAggregator events) : base(name, events)
        {
            Mesh = mesh;
            Renderer = renderer;
            Decals = decals;
            Instances = instances;
            // Registers with the shared mesh, which uploads the base geometry on first use and
            // counts this instance.
            Mesh.CreateInstance(Name);
        }

        public override void SetStatus(bool visible, bool enabled)
        {
            base.SetStatus(visible, enabled);
            UpdateVisibility();
        }

        public override void SetMaterial(RprVizMaterial material)
        {
            base.SetMaterial(material);
            UpdateMaterial();
        }

        public override void UpdateMaterial()
        {
            base.UpdateMaterial();

            if (Material != null && Material.Data != null)
            {
                MaterialData data = Material.Data;
                if (data.IsMetallicPaint)
                {
                    // Metallic paint takes the UV density that the mesh measured at upload.
                    data.UvDensity = Mesh.UvDensity;
                    data.Id += Name; // give unique ID to this instance's part of the material network
                }

                if (Renderer.IsInitialized)
                {
                    // Only material slot 0 is set.
                    Renderer.Systems.Model.SetShapeMaterial(Name, /*atIndex:*/0, Material.Data);
                }
                // Visibility depends on the material; for example, a completely transparent
                // material hides the shape.
                UpdateVisibility();
            }
        }

        public override void SetAttributes(AttributeSet attributes)
        {
            base.SetAttributes(attributes);
            UpdateDecals(attributes);
        }

        public override void DeleteAttribute(string name)
        {
            base.DeleteAttribute(name);
            // Deleting either decal attribute empties its list and re-applies decals, so the
            // removed names no longer count.
            if (name == DisabledDecalsAttribute)
            {
                _disabledDecalInstanceNames = new string[] { };
                UpdateAppliedDecals();
            }
            else if (name == DecalsAttribute)
            {
                _decalInstanceNames = new string[] { };
                UpdateAppliedDecals();
            }
        }

        public override bool Delete()
        {
            // Also releases this instance from the mesh, which lowers the mesh's instance count;
            // always returns true.
            base.Delete();
            Mesh.DeleteInstance(Name);
            return true;
        }

        public override void InstanceDeleted()
        {
            base.InstanceDeleted();
            Delete();
        }

        protected override void TransformChanged()
        {
            base.TransformChanged();
            if (Renderer.IsInitialized)
            {
                // Projection data comes from the current world transform, so it is recomputed on
                // every transform update.
                ProjectorData? data = GetUvProjectorData();
                Renderer.Systems.Model.SetShapeGroupTransform(Name, WorldTransform, data);
                // While projection is active, the material is re-applied after the transform.
                if (data != null) UpdateMaterial();
            }
        }

        private ProjectorData? GetUvProjectorData()
        {
            // Data is produced only for a linked "coordinate" shader that reports a projection
            // type; otherwise the result is null.
            if (ProjectorShader == null) return null;
            Matrix shaderTransform = new Matrix(ProjectorShader.WorldTransform);
            if (ProjectorShader.LinkedShaders.ContainsKey("coordinate"))
            {
                RprVizShader coord = ProjectorShader.LinkedShaders["coordinate"];
                uint? type = coord.GetProjectionType();
                // A missing projection transform counts as identity.
                Matrix projectionTransform = coord.GetProjectionTransform() != null ? new Matrix(coord.GetProjectionTransform()) : Matrix.Identity;
                if (type != null)
                {
                    Matrix worldShaderTransform = shaderTransform * WorldTransform;
                    // The operands are multiplied in the order projection, shader world transform,
                    // item world transform.
                    Matrix transform = projectionTransform * worldShaderTransform;
                    return new ProjectorData((uint)type, transform);
                }
            }
            return null;
        }

        protected override void MotionChanged()
        {
            base.MotionChanged();
            if (Renderer.IsInitialized)
            {
                Renderer.Systems.Model.SetShapeGroupMotion(Name, WorldMotion);
            }
        }

        private void UpdateVisibility()
        {
            if (!Renderer.IsInitialized) return;
            // Visible only when a material with data is assigned and it is not completely transparent;
            // Active hides it further.
            bool willBeVisible = Material != null && Material.Data != null && !Material.Data.IsCompletelyTransparent;
            bool willBeEnabled = Enabled;
            bool renderEnabled = Enabled;
            // Render visibility requires both Active and a visible material, while the enabled
            // state passes through unchanged.
            bool renderVisible = Active && willBeVisible;
            Renderer.Systems.Model.SetShapeGroupVisibility(Name, renderVisible, willBeEnabled, renderEnabled);
        }

        private void UpdateDecals(AttributeSet attributes)
        {
            if (attributes == null) return;
            UpdateDecalNames(attributes);
            UpdateDisabledDecalNames(attributes);
        }

        private void UpdateDecalNames(AttributeSet attributes)
        {
            // Each list changes only when its key is present in the set.
            if (!attributes.HasEntry(DecalsAttribute)) return;
            _decalInstanceNames = attributes.GetStringArray(DecalsAttribute);
            UpdateAppliedDecals();
        }

        private void UpdateDisabledDecalNames(AttributeSet attributes)
        {
            if (!attributes.HasEntry(DisabledDecalsAttribute)) return;
            _disabledDecalInstanceNames = attributes.GetStringArray(DisabledDecalsAttribute);
            UpdateAppliedDecals();
        }

        private void UpdateAppliedDecals()
        {
            // Applied decals are the listed instances that are not disabled and exist in
            // Instances, mapped to their mesh item names, with duplicates merged. For example,
            // decals [a,b,c] with disabled [b] and c unknown leave only a's mesh.
            HashSet<string> decalMeshNames = new HashSet<string>();
            HashSet<string> disabledDecalNames = new HashSet<string>(_disabledDecalInstanceNames);
            foreach (string instanceName in _decalInstanceNames)
            {
                if (!disabledDecalNames.Contains(instanceName))
                {
                    RprVizInstance decalInstance = null;
                    if (Instances.TryGetValue(instanceName, out decalInstance))
                    {
                        decalMeshNames.Add(decalInstance.ItemName);
                    }
                }
            }
            // The whole set is passed on every call, even when it is empty.
            Decals.ApplyToTarget(Name, decalMeshNames);
        }

        private RprVizShader ProjectorShader { get; set; }

        public void SetProjectorShader(RprVizShader shader)
        {
            // Calls TransformChanged right away so the projection data reaches the renderer.
            ProjectorShader = shader;
            TransformChanged();
        }
    }
}
