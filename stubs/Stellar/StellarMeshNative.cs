// Stand-in for the native half of the Stellar bridge's mesh wrapper (not to be had): the eight-argument ModifyMesh that StellarMesh's six-argument one forwards to fails as a call into the absent library does.
using System;

internal static unsafe class StellarMeshNative
{
	internal static void ModifyMesh(this StellarMesh mesh,
		int* indices, int numIndices,
		float* positions, int numPositions,
		float* normals, int numNormals,
		int trailing1, int trailing2)
	{
		throw new DllNotFoundException("Stellar is not here (stand-in): no renderer, texture, buffer or shape exists");
	}
}
