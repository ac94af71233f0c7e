/*
 * Turns CPU copies of two rendered passes, position and normal, into lists of surface sample
 * points for 1024, 256 and 64 texel grids. The caller first hands over both image streams through
 * the SaveTemp methods, then calls ComputeBakingPoints. That method reads the streams into a
 * BpRes-square grid, keeping only covered texels. It then shrinks the grid by 4 per side for each
 * level and collects points, filling gaps from nearby covered texels.
 * GetCurrentResolutionBakingPoints later picks the list that matches a target size.
 */
using Daldarix.Common.Base.Types;
using System;
using System.Collections.Generic;
using System.IO;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	public class GeometryBakingSourceData : IDisposable
	{
		public static readonly bool HIGH_RES_BAKEPOINT_PROJECTION = true;

		/// <summary>
		/// 4096 when high-res projection is on, otherwise 1024, so the source grid is one 4x
		/// subsampling step above the 1024 list.
		/// </summary>
		private static readonly int BpRes = (HIGH_RES_BAKEPOINT_PROJECTION ? 4096 : 1024);

		/// <summary>
		/// Each texel takes 16 bytes (x, y, z and coverage floats), so a 4096 grid needs
		/// 4096*4096*16 = 268,435,456 bytes.
		/// </summary>
		private MemoryStream tempPositionPassResults;

		private MemoryStream tempNormalPassResults;

		/// <summary>
		/// Indexed [column, row]; a null cell means the texel was not covered.
		/// </summary>
		private GeometrySourcePoint[,] PointSourceData;

		private bool _disposedValue;

		public List<GeometryBakingPoint> BakingPoints1024 { get; private set; }

		public List<GeometryBakingPoint> BakingPoints256 { get; private set; }

		public List<GeometryBakingPoint> BakingPoints64 { get; private set; }

		public void SaveTempPositionPassResults(MemoryStream positionTargetImageData)
		{
			tempPositionPassResults = new MemoryStream();
			// CopyTo reads from the source's current position, so the source must already be at
			// the start of the image data.
			positionTargetImageData.CopyTo(tempPositionPassResults);
			// Rewinds the copy so the reader begins at the first texel.
			tempPositionPassResults.Seek(0L, SeekOrigin.Begin);
		}

		public void SaveTempNormalPassResults(MemoryStream normalTargetImageData)
		{
			tempNormalPassResults = new MemoryStream();
			normalTargetImageData.CopyTo(tempNormalPassResults);
			tempNormalPassResults.Seek(0L, SeekOrigin.Begin);
		}

		public IEnumerable<GeometryBakingPoint> GetCurrentResolutionBakingPoints(Int2 resolution)
		{
			// Only these three exact square sizes match; any other size, or any call before
			// ComputeBakingPoints, returns null.
			if (resolution == new Int2(1024, 1024))
			{
				return BakingPoints1024;
			}
			if (resolution == new Int2(256, 256))
			{
				return BakingPoints256;
			}
			if (resolution == new Int2(64, 64))
			{
				return BakingPoints64;
			}
			return null;
		}

		public void ComputeBakingPoints()
		{
			PointSourceData = new GeometrySourcePoint[BpRes, BpRes];
			// Position must be read first because the normal read writes into the point objects it
			// creates.
			ReadPositionRenderTarget();
			ReadNormalRenderTarget();
			GeometrySourcePoint[,] sourceData1024;
			if (HIGH_RES_BAKEPOINT_PROJECTION)
			{
				sourceData1024 = SubSampleSourceData(PointSourceData, 4096);
			}
			else
			{
				sourceData1024 = PointSourceData;
			}
			BakingPoints1024 = FindSamplePointsFromSourceData(sourceData1024, 1024);
			// Each level is subsampled from the previous level's grid, so 64 is built from 256
			// rather than from the full source.
			GeometrySourcePoint[,] sourceData256 = SubSampleSourceData(sourceData1024, 1024);
			BakingPoints256 = FindSamplePointsFromSourceData(sourceData256, 256);
			GeometrySourcePoint[,] sourceData64 = SubSampleSourceData(sourceData256, 256);
			BakingPoints64 = FindSamplePointsFromSourceData(sourceData64, 64);
			// Drops the full-resolution grid once all three lists exist.
			PointSourceData = null;
		}

		private void ReadPositionRenderTarget()
		{
			BinaryReader binaryReader = new BinaryReader(tempPositionPassResults);
			for (int i = 0; i < BpRes; i++)
			{
				for (int j = 0; j < BpRes; j++)
				{
					Float3 position = default(Float3);
					position.x = binaryReader.ReadSingle();
					position.y = binaryReader.ReadSingle();
					position.z = binaryReader.ReadSingle();
					float coverage = binaryReader.ReadSingle();
					// Strictly greater, so a coverage of exactly 0.5 leaves the cell null.
					if (coverage > 0.5f)
					{
						// The origin normal is a placeholder until the normal pass fills it.
						PointSourceData[j, i] = new GeometrySourcePoint
						{
							Position = position,
							Normal = Float3.Origin
						};
					}
				}
			}
			tempPositionPassResults = null;
		}

		private void ReadNormalRenderTarget()
		{
			BinaryReader binaryReader = new BinaryReader(tempNormalPassResults);
			for (int i = 0; i < BpRes; i++)
			{
				for (int j = 0; j < BpRes; j++)
				{
					Float3 normal = default(Float3);
					normal.x = binaryReader.ReadSingle();
					normal.y = binaryReader.ReadSingle();
					normal.z = binaryReader.ReadSingle();
					float coverage = binaryReader.ReadSingle();
					if (coverage > 0.5f)
					{
						// The stored normal is the negated value read from the normal pass.
						PointSourceData[j, i].Normal = -normal;
					}
				}
			}
			tempNormalPassResults = null;
		}

		/// <summary>
		/// Covered texels are copied directly. An uncovered texel takes the mean position and
		/// normalized summed normal of covered cells in a 5x5 window clipped at the edges; for
		/// example, at (0,0) the window is 3x3, and 3 covered cells give positionSum/3. Texels with
		/// no covered neighbour produce no point.
		/// </summary>
		private List<GeometryBakingPoint> FindSamplePointsFromSourceData(GeometrySourcePoint[,] pointSourceData, int res)
		{
			List<GeometryBakingPoint> list = new List<GeometryBakingPoint>();
			for (int i = 0; i < res; i++)
			{
				for (int j = 0; j < res; j++)
				{
					if (pointSourceData[i, j] != null)
					{
						list.Add(new GeometryBakingPoint
						{
							Position = pointSourceData[i, j].Position,
							Normal = pointSourceData[i, j].Normal,
							Texel = new Int2(i, j)
						});
						continue;
					}
					float coveredCount = 0f;
					Float3 positionSum = Float3.Origin;
					Float3 normalSum = Float3.Origin;
					int windowRadius = 2;
					for (int k = Math.Max(0, i - windowRadius); k <= Math.Min(res - 1, i + windowRadius); k++)
					{
						for (int l = Math.Max(0, j - windowRadius); l <= Math.Min(res - 1, j + windowRadius); l++)
						{
							if (pointSourceData[k, l] != null)
							{
								positionSum += pointSourceData[k, l].Position;
								normalSum += pointSourceData[k, l].Normal;
								coveredCount += 1f;
							}
						}
					}
					if (coveredCount > 0f)
					{
						list.Add(new GeometryBakingPoint
						{
							Position = positionSum / coveredCount,
							Normal = normalSum.Normalize(),
							Texel = new Int2(i, j)
						});
					}
				}
			}
			return list;
		}

		private GeometrySourcePoint[,] SubSampleSourceData(GeometrySourcePoint[,] pointSourceData, int srcres)
		{
			// Each output cell averages the covered cells of a 4x4 input block; with srcres 1024,
			// output (10,3) reads inputs 40..43 by 12..15. An uncovered block stays null, so gaps
			// carry down to coarser levels.
			int dstres = srcres / 4;
			GeometrySourcePoint[,] result = new GeometrySourcePoint[dstres, dstres];
			for (int i = 0; i < dstres; i++)
			{
				for (int j = 0; j < dstres; j++)
				{
					GeometrySourcePoint geometrySourcePoint = null;
					float coveredCount = 0f;
					for (int k = 0; k < 4; k++)
					{
						for (int l = 0; l < 4; l++)
						{
							if (pointSourceData[i * 4 + k, j * 4 + l] != null)
							{
								if (geometrySourcePoint == null)
								{
									geometrySourcePoint = new GeometrySourcePoint
									{
										Normal = Float3.Origin,
										Position = Float3.Origin
									};
								}
								geometrySourcePoint.Position += pointSourceData[i * 4 + k, j * 4 + l].Position;
								geometrySourcePoint.Normal += pointSourceData[i * 4 + k, j * 4 + l].Normal;
								coveredCount += 1f;
							}
						}
					}
					if (coveredCount > 0f)
					{
						// Divides the summed position by the covered count and renormalizes the
						// summed normal.
						geometrySourcePoint.Position *= 1f / coveredCount;
						geometrySourcePoint.Normal = geometrySourcePoint.Normal.Normalize();
					}
					result[i, j] = geometrySourcePoint;
				}
			}
			return result;
		}

		public GeometryBakingSourceData()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					// Both streams are already null after ComputeBakingPoints has read them, so
					// this only releases streams saved but never consumed.
					tempNormalPassResults?.Dispose();
					tempPositionPassResults?.Dispose();
				}
				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
