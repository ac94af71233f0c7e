/*
 * Packs a normal into 16 bits and back. Compress normalizes it, maps X and Y from [-1,1] to bytes
 * 0–255 (X in the high byte, Y in the low one) and drops Z. Decompress reverses the mapping and
 * rebuilds Z as the non-negative root of 1 − x² − y².
 */
namespace Daldarix.ImportExport.GltfExporter
{
	public static class NormalCompressor
	{
		public static ushort Compress(Exchange.Common.Types.Float3 normal)
		{
			ushort outX = 0;
			ushort outY = 0;
			ushort outZ = 0;
			ushort outXYZ = 0;
			Exchange.Common.Types.Float3 n = normal.Normalized();

			Exchange.Common.Types.Float3 range_2 = ((n * 0.5f) + 0.5f);

			// Truncation maps (0,0,1) to 127 on both axes, giving 0x7F7F.
			outX = (ushort)(range_2.X * 255.0f);
			outY = (ushort)(range_2.Y * 255.0f);
			outXYZ = (ushort)(outZ | (outX << 8) | outY);
			return outXYZ;
		}

		public static Exchange.Common.Types.Float3 Decompress(ushort v)
		{
			Exchange.Common.Types.Float3 outXYZ = new Exchange.Common.Types.Float3();
			ushort lo = (ushort)(v & 0x00ff);
			ushort hi = (ushort)((v & 0xff00) >> 8);
			outXYZ.X = (float)hi * (1.0f / 255.0f);
			outXYZ.Y = (float)lo * (1.0f / 255.0f);
			// Z is rebuilt as the positive root from X and Y, since its sign is not stored.
			float nx = outXYZ.X * 2.0f - 1.0f;
			float ny = outXYZ.Y * 2.0f - 1.0f;
			outXYZ.Z = (float)(System.Math.Sqrt(System.Math.Max(0.0f, 1.0f - (nx * nx + ny * ny))) * 0.5f + 0.5f);
			outXYZ = (outXYZ - 0.5f) * 2.0f;
			return outXYZ;
		}
	}
}
