// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the four words a shape is filtered by.
namespace PhysX
{
    public struct FilterData
    {
        public uint Word0 { get; set; }
        public uint Word1 { get; set; }
        public uint Word2 { get; set; }
        public uint Word3 { get; set; }
    }
}
