namespace Daldarix.ImportExport.GltfExporter
{
	using System;
	using System.Linq;

	/// <summary>
	/// Hue, saturation and value, all in [0,1]. Hue is stored as a fraction of a full turn, not in
	/// degrees.
	/// </summary>
	public class Hsv
	{
		public float H { get; set; }
		public float S { get; set; }
		public float V { get; set; }

		public Hsv()
		{
			H = 0.0f;
			S = 0.0f;
			V = 0.0f;
		}

		public static Hsv FromRGB(float r, float g, float b)
		{
			Hsv hsv = new Hsv();
			// compute max and min
			float min = Math.Min(r, g);
			min = Math.Min(min, b);
			float max = Math.Max(r, g);
			max = Math.Max(max, b);
			// compute v
			hsv.V = max;
			float delta = max - min;
			// compute s
			if (max != 0.0f)
			{
				hsv.S = delta / max;
			}
			else
			{
				// r = g = b = 0     // s = 0, v is undefined
				hsv.S = 0.0f;
				hsv.H = 0.0f;
				hsv.V = 0.0f;
				return hsv;
			}
			// compute h
			if (r == max)
			{// between yellow & magenta
				// When delta is 0 (grey) this divides to NaN or infinity, which the check below
				// resets to hue 0.
				hsv.H = (g - b) / delta;
			}
			else if (g == max)
			{// between cyan & yellow
				hsv.H = 2.0f + (b - r) / delta;
			}
			else
			{// between magenta & cyan
				hsv.H = 4.0f + (r - g) / delta;
			}
			// check for NaN in hue (can happen if we divide by zero somewhere)
			if (float.IsNaN(hsv.H) || float.IsInfinity(hsv.H))
			{
				hsv.H = 0.0f;
			}
			else
			{
				// convert hue to degrees
				hsv.H *= 60.0f;
				// make sure it's valid
				if (hsv.H < 0.0f)
				{
					hsv.H += 360.0f; // > (0 - 360)
				}
				hsv.H *= 1.0f / 360.0f;// > (0 - 1)
			}

			return hsv;
		}

		public static Hsv FromRGB(byte r, byte g, byte b)
		{
			return FromRGB((float)r * (1.0f / 255.0f), (float)g * (1.0f / 255.0f), (float)b * (1.0f / 255.0f));
		}

		public static Hsv FromRGB(Exchange.Common.Types.Float3 rgb)
		{
			return FromRGB(rgb.X, rgb.Y, rgb.Z);
		}

		public void ToRGB(ref float r, ref float g, ref float b)
		{
			float hdeg = (this.H /* (0 - 1) */ * 360.0f) /* (0 - 360) */;

			int i;
			float f, p, q, t;
			// When saturation is zero the hue is ignored.
			if (S == 0)
			{
				// achromatic (grey)
				r = g = b = V;
				return;
			}
			hdeg /= 60.0f;         // sector 0 to 5
			// H of exactly 1 gives sector 6, which is wrapped to sector 0 so it produces the same
			// result as hue 0.
			if (hdeg == 6.0f)
			{
				hdeg = 0.0f;
			}
			i = (int)Math.Floor(hdeg);
			f = hdeg - (float)i;          // fractional part of h
			p = V * (1.0f - S);
			q = V * (1.0f - S * f);
			t = V * (1.0f - S * (1.0f - f));
			switch (i)
			{
				case 0:
					r = V; g = t; b = p;
					break;
				case 1:
					r = q; g = V; b = p;
					break;
				case 2:
					r = p; g = V; b = t;
					break;
				case 3:
					r = p; g = q; b = V;
					break;
				case 4:
					r = t; g = p; b = V;
					break;
				default:		// case 5:
					r = V; g = p; b = q;
					break;
			}
		}

		public void ToRGB(ref Exchange.Common.Types.Float3 rgb)
		{
			this.ToRGB(ref rgb.X, ref rgb.Y, ref rgb.Z);
		}

		public void ToRGB(ref byte r, ref byte g, ref byte b)
		{
			float rf = 0, gf = 0, bf = 0;
			this.ToRGB(ref rf, ref gf, ref bf);
			// Truncates rather than rounds, so 0.999 becomes 254.
			r = (byte)(rf * 255.0f);
			g = (byte)(gf * 255.0f);
			b = (byte)(bf * 255.0f);
		}
	}
}
