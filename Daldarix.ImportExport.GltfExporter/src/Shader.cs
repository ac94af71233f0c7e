/*
 * Base class for baking a procedural texture on the CPU: a subclass overrides Initialize and
 * DoShading(u, v) and registers bitmap inputs through GetShaderTexture. Render locks the target
 * bitmap, calls Initialize and locks every registered texture. It then evaluates DoShading per
 * pixel with rows run in parallel, routes the four results into output channels through the
 * mapping and ops arrays, and unlocks everything. SetDefaultColor supplies the values for
 * FromDefaultColor channels.
 */
namespace Daldarix.ImportExport.GltfExporter
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Linq;
	using System.Threading.Tasks;
	using Daldarix.ImportExport.GltfExporter;

	public class Shader
	{
		/// <summary>
		/// FromRed..FromAlpha (0–3) index the four values DoShading returns. Discard keeps the
		/// destination pixel's channel, and FromDefaultColor uses the value set by SetDefaultColor.
		/// </summary>
		public enum ColorMapping
		{
			Discard = -1,
			FromRed,
			FromGreen,
			FromBlue,
			FromAlpha,
			FromDefaultColor
		}

		public enum ColorOps
		{
			None = -1,
			Invert = 0
		}

		private List<ShaderTexture> mTextures = new List<ShaderTexture>();
		/// <summary>
		/// Default color as 0–255 ints per output channel; it stays null until SetDefaultColor
		/// runs, so FromDefaultColor mappings need that call first.
		/// </summary>
		private int[] mDefaultColor;
		protected ShaderFloat4 mDefaultColorF;

		public void SetDefaultColor(ShaderFloat4 value)
		{
			this.SetDefaultColor(value.r, value.g, value.b, value.a);
		}

		public void SetDefaultColor(Exchange.Common.Types.Float4 value)
		{
			this.SetDefaultColor(value.X, value.Y, value.Z, value.W);
		}

		public void SetDefaultColor(Exchange.Common.Types.Float3 value)
		{
			this.SetDefaultColor(value.X, value.Y, value.Z);
		}

		public void SetDefaultColor(float value)
		{
			this.SetDefaultColor(value, value, value);
		}

		/// <summary>
		/// Values are scaled by 255 and truncated, not clamped, e.g. 0.5 gives 127; Render clamps
		/// them to 0–255 when it uses them.
		/// </summary>
		public void SetDefaultColor(float r, float g, float b, float a)
		{
			mDefaultColorF = new ShaderFloat4(r, g, b, a);
			mDefaultColor = new int[4];
			mDefaultColor[0] = (int)(r * 255.0f);
			mDefaultColor[1] = (int)(g * 255.0f);
			mDefaultColor[2] = (int)(b * 255.0f);
			mDefaultColor[3] = (int)(a * 255.0f);
		}

		public void SetDefaultColor(float r, float g, float b)
		{
			mDefaultColorF = new ShaderFloat4(r, g, b, 1.0f);
			mDefaultColor = new int[4];
			mDefaultColor[0] = (int)(r * 255.0f);
			mDefaultColor[1] = (int)(g * 255.0f);
			mDefaultColor[2] = (int)(b * 255.0f);
			mDefaultColor[3] = 255;
		}

		public System.Drawing.Bitmap Render(int width, int height, System.Drawing.Bitmap toExistingBitmap = null, Shader.ColorMapping[] mapping = null, Shader.ColorOps[] ops = null)
		{
			Bitmap bmp = toExistingBitmap;
			if (bmp == null)
			{
				bmp = GltfTextureOps.CreateBitmap(width, height);
			}
			else
			{
				// An existing bitmap is always rendered at its own size; the width and height
				// arguments are ignored.
				width = bmp.Width;
				height = bmp.Height;
			}
			var lockedBitmapData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);

			System.IntPtr pSrc = lockedBitmapData.Scan0;

			unsafe
			{
				// The bits are locked as 32 bpp premultiplied ARGB, the format CreateBitmap makes and
				// ShaderTexture reads, so each pixel is one 32-bit int.
				int* pDst = (int*)pSrc.ToPointer();
				// Ensures that we bypass the alpha, and dst always points to logical pixel chunks
				int stride = lockedBitmapData.Stride >> 2;
				// Default color mapping
				if (mapping == null)
				{
					mapping = DefaultColorMapping();
				}

				if (ops == null)
				{
					ops = DefaultColorOps();
				}
				// Initialize runs before the lock loop, so textures it registers through
				// GetShaderTexture are locked for the render too.
				Initialize();
				foreach (ShaderTexture texture in mTextures)
				{
					texture.Lock();
				}

				// u = x / width, so samples fall on the left and top edges of pixels, e.g. width 4
				// gives u = 0, 0.25, 0.5, 0.75, never 1.
				float bmpToTex_x = 1.0f / (float)width;
				float bmpToTex_y = 1.0f / (float)height;
				
				// Each row writes only its own pixels, but DoShading is called from several rows
				// at once and must tolerate that.
				System.Threading.Tasks.Parallel.For(0, height, (y) =>
				{
					int row = y * stride;
					float tcoord_y = y * bmpToTex_y;
					int[] chanel = new int[] { 0, 0, 0, 0 };

					for (int x = 0; x < width; ++x)
					{
						float tcoord_x = x * bmpToTex_x;
						float[] conv = this.DoShading(tcoord_x, tcoord_y).ToArray(); // (it's not very efficient to convert this on the fly every time)
						// Discarded channels fall back to opaque black on a new bitmap and to the
						// current pixel on an existing one.
						int[] dst = {0, 0, 0, 255};
						if(toExistingBitmap != null)
						{
							var dstc = Color.FromArgb((pDst + row)[x]);
							dst[0] = dstc.R;
							dst[1] = dstc.G;
							dst[2] = dstc.B;
							dst[3] = dstc.A;
						}
						for (int i = 0; i < 4; ++i)
						{
							// Change from [255, 0, 0, 0] to [0, 0, 0, 0] map to red
							if (mapping[i] == Shader.ColorMapping.Discard)
							{
								chanel[i] = dst[i];
							}
							else
							{
								if (mapping[i] == Shader.ColorMapping.FromDefaultColor)
								{
									chanel[i] = mDefaultColor[i];
								}
								else
								{
									chanel[i] = (int)(conv[(int)mapping[i]] * 255.0f);
								}
								// Clamping happens before inversion, e.g. a shaded 1.2 becomes
								// 306, then 255, then 0 when inverted; discarded channels skip
								// both steps.
								chanel[i] = Math.Max(0, Math.Min(255, chanel[i]));
								if (ops[i] == Shader.ColorOps.Invert)
								{
									chanel[i] = 255 - chanel[i];
								}
							}
						}
						// This one is a bit odd, but it needs to be in this order
						(pDst + row)[x] = (Color.FromArgb(chanel[3], chanel[0], chanel[1], chanel[2])).ToArgb();
					}
				});
			}

			bmp.UnlockBits(lockedBitmapData);

			foreach (ShaderTexture texture in mTextures)
			{
				texture.Unlock();
			}

			return bmp;
		}

		/// <summary>
		/// Clears the chached previous bitmap and returns a new one for it
		/// </summary>
		/// <param name="bmp"></param>
		/// <returns></returns>
		protected ShaderTexture GetShaderTexture(ShaderTexture previous, System.Drawing.Bitmap bmp)
		{
			// Replaces a registered input by taking previous out of mTextures. A null bitmap
			// leaves nothing registered and returns null; otherwise a new ShaderTexture is
			// registered and returned.
			if (previous != null)
			{
				mTextures.Remove(previous);
			}
			if (bmp == null)
			{
				return null;
			}
			previous = new ShaderTexture(bmp);
			mTextures.Add(previous);
			return previous;
		}

		public virtual ShaderFloat4 DoShading(float u, float v)
		{
			return new ShaderFloat4();
		}

		public virtual void Initialize()
		{

		}

		public static Shader.ColorMapping[] DefaultColorMapping()
		{
			return new ColorMapping[4] { ColorMapping.FromRed, ColorMapping.FromGreen, ColorMapping.FromBlue, ColorMapping.FromAlpha };
		}

		public static Shader.ColorMapping[] CreateColorMapping(Shader.ColorMapping red, Shader.ColorMapping green, Shader.ColorMapping blue, Shader.ColorMapping alpha)
		{
			return new ColorMapping[4] { red, green, blue, alpha };
		}

		public static Shader.ColorOps[] DefaultColorOps()
		{
			return new Shader.ColorOps[4] { ColorOps.None, ColorOps.None, ColorOps.None, ColorOps.None };
		}

		public static Shader.ColorOps[] CreateColorOps(Shader.ColorOps redOp, Shader.ColorOps greenOp, Shader.ColorOps blueOp, Shader.ColorOps alphaOp)
		{
			return new Shader.ColorOps[4] { redOp, greenOp, blueOp, alphaOp };
		}
	}
}
