/*
 * Reads white balance from ASCII text. The third line holds three gain values and the fourth holds
 * three bias values, and the other lines are read and ignored. ParseWhiteBalanceFile opens the
 * file read-only and delegates to the stream parser. Missing lines leave the defaults of gain 1
 * and bias 0.
 */
using Daldarix.Common.Base.Types;
using System.Globalization;
using System.IO;
using System.Text;

namespace Daldarix.Common.Image
{
	/// <summary>
	/// Parser for Spheron white balance format
	/// </summary>
	public static class SpheronWhiteBalanceParser
	{
		/// <summary>
		/// Parses the white balance stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>White balance</returns>
		public static SpheronWhiteBalance ParseWhiteBalanceStream(Stream stream)
		{
			var whitebalance = new SpheronWhiteBalance();

			try
			{
				var streamReader = new StreamReader(stream, Encoding.ASCII);
				streamReader.ReadLine(); // 0.000000 0.000000 0.000000 0.000000 0.000000 0.000000 0.000000 0.000000 = 
				streamReader.ReadLine(); // 1.000000 1.000000 1.000000 0.000000 0.000000 0.000000 none = 

				// try reading color gain & bias
				var lineColorGain = streamReader.ReadLine(); // 0.769281 0.938606 1.063823
				var lineColorBias = streamReader.ReadLine(); // 0.111087 0.096583 0.080039

				streamReader.ReadLine(); // 0.769281 0.938606 1.063823 0.111087 0.096583 0.080039 none = 
				streamReader.ReadLine(); // 0.000000 0.000000 0.000000 0.000000 0.000000 0.000000 cubic(0) = 

				// ReadLine returns null past the end of the stream, so input with fewer than four
				// lines returns the defaults unchanged.
				if (lineColorGain == null || lineColorBias == null)
				{
					return whitebalance;
				}

				// Tokens are split on spaces and tabs with empty entries dropped, and parsed with
				// the invariant culture so the dot is the decimal point. Fewer than three tokens
				// or a malformed number throw, and that exception is not caught here.
				var arrayColorGain = lineColorGain.Split(new [] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
				whitebalance.ColorGain = new Float3()
				{
					X = float.Parse(arrayColorGain[0], NumberFormatInfo.InvariantInfo),
					Y = float.Parse(arrayColorGain[1], NumberFormatInfo.InvariantInfo),
					Z = float.Parse(arrayColorGain[2], NumberFormatInfo.InvariantInfo)
				};
				var arrayColorBias = lineColorBias.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
				whitebalance.ColorBias = new Float3()
				{
					X = float.Parse(arrayColorBias[0], NumberFormatInfo.InvariantInfo),
					Y = float.Parse(arrayColorBias[1], NumberFormatInfo.InvariantInfo),
					Z = float.Parse(arrayColorBias[2], NumberFormatInfo.InvariantInfo)
				};
			}
			catch (EndOfStreamException)
			{
			}
			return whitebalance;
		}

		/// <summary>
		/// Parses the white balance file.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <returns>White balance</returns>
		public static SpheronWhiteBalance ParseWhiteBalanceFile(string filename)
		{
			SpheronWhiteBalance whitebalance;
			// The using block closes the file after parsing, including when parsing throws.
			using (var fileStream = File.Open(filename, FileMode.Open, FileAccess.Read))
			{
				whitebalance = ParseWhiteBalanceStream(fileStream);
			}
			return whitebalance;
		}
	}
}
