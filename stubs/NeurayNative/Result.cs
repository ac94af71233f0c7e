// Stand-in for the result codes of the native neuray library's renderer (not to be had), as NeurayRenderer reads them.
namespace Daldarix.Raytrace.Iray
{
    public enum Result
    {
        Cancelled = -1,
        Success = 0,
        Rendering = 1
    }
}
