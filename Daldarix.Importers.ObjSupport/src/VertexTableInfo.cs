/*
 * Stores the vertex, UV and normal indices of one face corner and compares them by value.
 */
namespace Daldarix.Importers.ObjSupport
{
	public class VertexTableInfo
	{
		public int VertexIndex;
		public int UvIndex;
		public int NormalIndex;

		/// <summary>
		/// Every index starts at -1, marking it as not yet given.
		/// </summary>
		public VertexTableInfo()
		{
			VertexIndex = -1;
			UvIndex = -1;
			NormalIndex = -1;
		}

		public VertexTableInfo(int v, int tv, int vn)
		{
			VertexIndex = v;
			UvIndex = tv;
			NormalIndex = vn;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is VertexTableInfo))
			{
				return false;
			}

			VertexTableInfo otherObj = obj as VertexTableInfo;

			if (otherObj.VertexIndex != VertexIndex)
			{
				return false;
			}

			if (otherObj.UvIndex != UvIndex)
			{
				return false;
			}

			if (otherObj.NormalIndex != NormalIndex)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Hashes VertexIndex alone; equal triples share it, so hashed lookups still match.
		/// </summary>
		public override int GetHashCode()
		{
			return VertexIndex.GetHashCode();
		}
	}
}
