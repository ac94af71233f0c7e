using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Colours of white light sources given by their colour temperature.
	/// </summary>
	public static class ColorWhitePoints
	{
		/// <summary>
		/// The RGB colour (0 to 1 per channel) of a black body at the temperature in kelvin, held
		/// between 1000 K and 40000 K; about 6600 K gives white, lower temperatures are redder.
		/// </summary>
		public static Color3F CalculateWhitePointForColorTemperature(float colorTemperature)
		{
			double t = Math.Max(1000.0, Math.Min(40000.0, colorTemperature)) / 100.0;
			double r = t <= 66 ? 255 : 329.698727446 * Math.Pow(t - 60, -0.1332047592);
			double g = t <= 66 ? 99.4708025861 * Math.Log(t) - 161.1195681661 : 288.1221695283 * Math.Pow(t - 60, -0.0755148492);
			double b = t >= 66 ? 255 : t <= 19 ? 0 : 138.5177312231 * Math.Log(t - 10) - 305.0447927307;
			return new Color3F(ToUnit(r), ToUnit(g), ToUnit(b));
		}

		private static float ToUnit(double channel)
		{
			return (float)(Math.Max(0.0, Math.Min(255.0, channel)) / 255.0);
		}
	}
}
