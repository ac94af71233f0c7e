// Stand-in for SlimDX (not served): the Direct3D 9 presentation parameters, plain data.
namespace SlimDX.Direct3D9
{
    public class PresentParameters
    {
    }
}
