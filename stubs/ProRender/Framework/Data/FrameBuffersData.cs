// Stand-in for the ProRender framework's frame-buffer set (LANLETRA.ProRender.Framework.Data.FrameBuffersData, FrameBufferData, FrameBufferType).
using System.Collections.Generic;
using System.Linq;

namespace LANLETRA.ProRender.Framework.Data
{
    public enum FrameBufferType
    {
        Color,
        Visual,
        Ao,
        CustomAov,
        MeshId,
        Normal,
        Position,
        Material,
        GeometricNormal,
        ZValue
    }

    public class FrameBufferData : DataObject
    {
        public FrameBufferData(FrameBufferType type, bool display, bool enabled)
        {
            Type = type;
            Display = display;
            Enabled = enabled;
        }

        public FrameBufferType Type { get; set; }
        public bool Display { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// One buffer per type: adding a type again replaces its entry.
    /// </summary>
    public class FrameBuffersData
    {
        private readonly List<FrameBufferData> _buffers = new List<FrameBufferData>();

        public IReadOnlyList<FrameBufferData> Buffers => _buffers;

        public void Add(FrameBufferData buffer)
        {
            _buffers.RemoveAll(b => b.Type == buffer.Type);
            _buffers.Add(buffer);
        }

        public FrameBuffersData Copy()
        {
            var copy = new FrameBuffersData();
            copy._buffers.AddRange(_buffers.Select(b => b.CopyAs<FrameBufferData>()));
            return copy;
        }

        public override bool Equals(object obj)
        {
            return obj is FrameBuffersData other && _buffers.Count == other._buffers.Count && _buffers.All(other._buffers.Contains);
        }

        public override int GetHashCode() => _buffers.Count;
    }
}
