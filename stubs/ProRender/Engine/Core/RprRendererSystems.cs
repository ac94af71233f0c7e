// Stand-in for the ProRender engine's renderer systems (LANLETRA.ProRender.Engine.Core: model, cameras, frame buffers): the model keeps the shape groups it is given.
using System;
using System.Collections.Generic;
using LANLETRA.ProRender.Engine.Cameras;
using LANLETRA.ProRender.Engine.FrameBuffers;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Engine.Core
{
    public class RprRendererSystems
    {
        public RprModelSystem Model { get; } = new RprModelSystem();
        public RprCameraSystem Cameras { get; } = new RprCameraSystem();
        public RprFrameBufferSystem FrameBuffers { get; } = new RprFrameBufferSystem();
    }

    public class RprCameraSystem
    {
        public CameraType ActiveCameraType { get; private set; }

        public void SetActiveCameraType(CameraType type) => ActiveCameraType = type;
    }

    public class RprShapeGroup
    {
        public MeshData Mesh { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; } = true;
        public MaterialData Material { get; set; }
        public Matrix Transform { get; set; } = Matrix.Identity;
        public ProjectorData? Projector { get; set; }
        public MotionData Motion { get; set; }
    }

    public class RprModelSystem
    {
        private readonly Dictionary<string, RprShapeGroup> _groups = new Dictionary<string, RprShapeGroup>();

        public IReadOnlyDictionary<string, RprShapeGroup> ShapeGroups => _groups;

        /// <summary>
        /// An UPDATE replaces the geometry of the group of that name and keeps its settings.
        /// </summary>
        public void AddMesh(MeshData data)
        {
            if (!_groups.TryGetValue(data.ShapeGroupName, out var group))
            {
                _groups[data.ShapeGroupName] = group = new RprShapeGroup();
            }
            group.Mesh = data;
        }

        public void DeleteShapeGroup(string name) => _groups.Remove(name);

        public void SetShapeGroupVisibility(string name, bool visible) => Change(name, g => g.Visible = visible);

        public void SetShapeGroupVisibility(string name, bool visible, bool enabled, bool renderEnabled)
            => Change(name, g => { g.Visible = visible; g.Enabled = enabled && renderEnabled; });

        public void SetShapeMaterial(string name, int index, MaterialData material) => Change(name, g => g.Material = material);

        public void SetShapeGroupTransform(string name, Matrix transform, ProjectorData? projector)
            => Change(name, g => { g.Transform = transform; g.Projector = projector; });

        public void SetShapeGroupMotion(string name, MotionData motion) => Change(name, g => g.Motion = motion);

        private void Change(string name, Action<RprShapeGroup> change)
        {
            if (_groups.TryGetValue(name, out var group)) change(group);
        }
    }
}
