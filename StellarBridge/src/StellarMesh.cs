
// This class is the wrapper for the C interface of the renderer (that C++ library)

public class StellarMesh : StellarMeshHandleBase
{
    /// <summary>
    /// Forwards to the eight-argument overload, passing 0 for both trailing arguments.
    /// </summary>
    public unsafe void ModifyMesh(
        int* indices, int numIndices,
             float* positions, int numPositions,
             float* normals, int numNormals)
    {
        this.ModifyMesh(indices, numIndices,
             positions, numPositions,
             normals, numNormals,0,0);
    }
}
