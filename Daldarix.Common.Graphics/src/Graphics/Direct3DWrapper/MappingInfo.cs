namespace Daldarix.Common.Graphics.Direct3DWrapper
{
	using System;
	using System.Reflection;
	using Daldarix.Common.Base.Types;

	/// <summary>
	/// The projection frame, tiling, shift, depth and rotation a decal keeps for one mapping type,
	/// so switching the mapping type back restores them. A zero projMtx means nothing is stored.
	/// </summary>
	[Serializable]
	[Obfuscation( Exclude = true )]
	public struct MappingInfo
	{
		public Matrix34 projMtx;
		public float tileS;
		public float tileT;
		public float shiftS;
		public float shiftT;
		public float depth;
		public float rotation;

		public MappingInfo( Matrix34 projMtx, float tileS, float tileT, float shiftS, float shiftT, float depth, float rotation )
		{
			this.projMtx = projMtx;
			this.tileS = tileS;
			this.tileT = tileT;
			this.shiftS = shiftS;
			this.shiftT = shiftT;
			this.depth = depth;
			this.rotation = rotation;
		}
	}
}
