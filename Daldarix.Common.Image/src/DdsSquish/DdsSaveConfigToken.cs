namespace Daldarix.Common.Image.DdsSquish
{
	/// <summary>
	/// How a DDS file is written: its pixel format and, for DXT formats, the squish compressor
	/// (0 cluster fit, 1 range fit, 2 iterative cluster fit).
	/// </summary>
	public class DdsSaveConfigToken
	{
		public DdsFileFormat m_fileFormat;
		public int m_compressorType;

		public DdsSaveConfigToken(DdsFileFormat fileFormat, int compressorType, int errorMetric, bool weightColourByAlpha, bool generateMipMaps)
		{
			m_fileFormat = fileFormat;
			m_compressorType = compressorType;
		}

		public int GetSquishFlags()
		{
			int squishFlags = 0;

			if (m_fileFormat == DdsFileFormat.DDS_FORMAT_DXT1)
				squishFlags |= SquishAdapter.kDxt1;
			else if (m_fileFormat == DdsFileFormat.DDS_FORMAT_DXT3)
				squishFlags |= SquishAdapter.kDxt3;
			else if (m_fileFormat == DdsFileFormat.DDS_FORMAT_DXT5)
				squishFlags |= SquishAdapter.kDxt5;

			if (m_compressorType == 1)
				squishFlags |= SquishAdapter.kColourRangeFit;
			else if (m_compressorType == 2)
				squishFlags |= SquishAdapter.kColourIterativeClusterFit;
			else
				squishFlags |= SquishAdapter.kColourClusterFit;

			return squishFlags;
		}
	}
}
