/*
 * Holds the two render targets of a cube shadow map, the cube map and its edge map, and offers two
 * ways to release them: one that leaves the targets in place and one that disposes and clears
 * them.
 */
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	public class CubeShadowMap : ICubeShadowMap
	{
		private RenderTarget cubeMap;
		public RenderTarget CubeMap
		{
			get { return cubeMap;}
			set { cubeMap = value;}
		}

		private RenderTarget cubeMapEdge;
		public RenderTarget CubeMapEdge
		{
			get { return cubeMapEdge; }
			set { cubeMapEdge = value; }
		}

		/// <summary>
		/// Keeps both RenderTarget references, so CubeMap and CubeMapEdge still return the same
		/// objects afterwards, unlike DisposeTexture.
		/// </summary>
		public void DropTexture()
		{
			if (cubeMap != null)
				cubeMap.DisposeDirectXTexture();
			if (cubeMapEdge != null)
				cubeMapEdge.DisposeDirectXTexture();
		}

		public void DisposeTexture()
		{
			if (cubeMap != null)
			{
				cubeMap.Dispose();
				// Clearing the field after Dispose makes a repeated call do nothing.
				cubeMap = null;
			}
			if (cubeMapEdge != null)
			{
				cubeMapEdge.Dispose();
				cubeMapEdge = null;
			}
		}
	}
}
