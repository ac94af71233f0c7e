/*
 * Converts colours between red-green-blue and hue-saturation-value. The Color4F constructor does
 * the RGB-to-HSV work, and the Color4 and Color3 constructors route through it. ToColor4F does the
 * reverse, and the other To methods route through it.
 */
using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Hue, saturation, value and alpha, each nominally 0 to 1. Hue is a fraction of a full turn
	/// (0 red, 1/3 green, 2/3 blue) and wraps, so a shifted hue may leave that range.
	/// </summary>
	[Serializable]
	public struct ColorHSVA
	{
		public float Hue;
		public float Saturation;
		public float Value;
		public float Alpha;

		public ColorHSVA(float hue, float saturation, float value, float alpha)
		{
			Hue = hue;
			Saturation = saturation;
			Value = value;
			Alpha = alpha;
		}

		public ColorHSVA(Color4F color)
		{
			float max = Math.Max(color.r, Math.Max(color.g, color.b));
			float min = Math.Min(color.r, Math.Min(color.g, color.b));
			float delta = max - min;
			Value = max;
			Alpha = color.a;
			// Black (max 0) gets saturation 0 instead of a division by zero. Grey (delta 0) gets
			// hue 0.
			Saturation = max > 0.0f ? delta / max : 0.0f;
			if (delta <= 0.0f)
			{
				Hue = 0.0f;
				return;
			}
			float sector;
			// Example: (1, 0.5, 0) gives max 1, delta 1, sector 0.5 and hue 0.5/6, about 0.083.
			// Magenta (1, 0, 1) gives sector -1 and hue -1/6, which wraps to 5/6.
			if (color.r == max)
			{
				sector = (color.g - color.b) / delta;
			}
			else if (color.g == max)
			{
				sector = 2.0f + (color.b - color.r) / delta;
			}
			else
			{
				sector = 4.0f + (color.r - color.g) / delta;
			}
			Hue = sector / 6.0f;
			if (Hue < 0.0f)
			{
				Hue += 1.0f;
			}
		}

		public ColorHSVA(Color4 color)
			: this(color.ToColor4F())
		{
		}

		public ColorHSVA(Color3 color, float alpha)
			: this(color.ToColor4F(alpha))
		{
		}

		public Color4F ToColor4F()
		{
			// Keeps only the fractional part of the hue, so 1.25 and -0.75 both act as 0.25. The
			// index % 6 below sends a sector that rounds up to 6 back to red.
			float hue = Hue - (float)Math.Floor(Hue);
			float sector = hue * 6.0f;
			int index = (int)sector;
			float fraction = sector - index;
			float p = Value * (1.0f - Saturation);
			float q = Value * (1.0f - Saturation * fraction);
			float t = Value * (1.0f - Saturation * (1.0f - fraction));
			switch (index % 6)
			{
			case 0:
				// Reverse of the example: hue 0.083 gives sector 0.5, index 0, fraction 0.5, p 0
				// and t 0.5, so (1, 0.5, 0) again.
				return new Color4F(Value, t, p, Alpha);
			case 1:
				return new Color4F(q, Value, p, Alpha);
			case 2:
				return new Color4F(p, Value, t, Alpha);
			case 3:
				return new Color4F(p, q, Value, Alpha);
			case 4:
				return new Color4F(t, p, Value, Alpha);
			default:
				return new Color4F(Value, p, q, Alpha);
			}
		}

		public Color3F ToColor3F()
		{
			return ToColor4F().ToColor3F();
		}

		public Color4 ToColor4()
		{
			return ToColor4F().ToColor4();
		}

		public Color3 ToColor3()
		{
			return ToColor3F().ToColor3();
		}
	}
}
