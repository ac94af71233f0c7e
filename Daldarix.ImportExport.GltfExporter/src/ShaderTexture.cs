/*
 * Samples colors from a Bitmap at texture coordinates, applying tiling, shift and rotation and
 * wrapping the result into the image. It returns normalized RGBA, scaled by an optional color
 * scale and raised to an optional gamma exponent. Pixels are read through a raw pointer that Lock
 * sets, so Sample may only run between Lock and its matching Unlock. Locks are counted per bitmap
 * in a static table that every instance shares, so several textures over one bitmap share a single
 * LockBits call, and the bits are released when the last of them unlocks or when Clear runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ShaderTexture
    {
        /// <summary>
        /// One entry per locked bitmap: the BitmapData from the first lock, and how many Lock calls
        /// Unlock has not yet matched.
        /// </summary>
        private class LockItem
        {
            public BitmapData mData;
            public int mLockCount;

            public LockItem(BitmapData data, int count)
            {
                mData = data;
                mLockCount = count;
            }
        }

        public enum Sampling
        {
            None,
            Bilinear,
        }

        private static Dictionary<Bitmap, LockItem> mLockTracker = new Dictionary<Bitmap, LockItem>();

        private Bitmap mBitmap;
        private BitmapData mSrcData;
        private unsafe int* mSrc;

        public Sampling mSampling = Sampling.Bilinear;
        public float mGammaCorrection = 1;

        private Float2 mToBitmapSpace;

        private Float2 mToTextureSpace;

        private int mWidth;
        private int mHeight;

        /// <summary>
        /// Backing fields for mRotation, mTileS and mTileT; writing them directly would leave
        /// mRotationMat and mScaleMat stale.
        /// </summary>
        private float mIRotation = 0;
        public float mShiftS = 0;
        public float mShiftT = 0;
        private float mITileS = 1;
        private float mITileT = 1;

        private Matrix34 mRotationMat;
        private Matrix34 mScaleMat;

        private ShaderFloat4 mColorScale = new ShaderFloat4(1, 1, 1, 1);

        public ShaderTexture(Bitmap bmp)
        {
            this.mBitmap = bmp;
            this.mWidth = this.mBitmap.Width;
            this.mHeight = this.mBitmap.Height;

            // Maps u and v in [0,1] to the last pixel index: a width of 256 gives 255. A width or
            // height of 1 uses a texel step of 1 below, which wraps back to the same pixel.
            this.mToBitmapSpace = new Float2(this.mWidth - 1, this.mHeight - 1);
            // Max keeps a width or height of 1 from dividing by zero. For a width of 256 the step
            // is 1/255, which is one texel in u.
            this.mToTextureSpace = new Float2(1.0f / Math.Max(this.mToBitmapSpace.X, 1.0f), 1.0f / Math.Max(this.mToBitmapSpace.Y, 1.0f));

            // Assigning through the properties builds mRotationMat and mScaleMat, which
            // TransformUV reads.
            this.mRotation = 0;
            this.mTileS = 1;
            this.mTileT = 1;
        }

        /// <summary>
        /// Unlocks every tracked bitmap however many Lock calls are still open, so no texture may
        /// sample through its pointer after this.
        /// </summary>
        public static void Clear()
        {
            foreach (var kvp in mLockTracker)
            {
                if (kvp.Value.mLockCount > 0)
                {
                    kvp.Key.UnlockBits(kvp.Value.mData);
                }
            }

            mLockTracker.Clear();
        }

        public unsafe void Lock()
        {
            // A second texture over the same bitmap reuses the existing lock and only raises its
            // count.
            if (mLockTracker.ContainsKey(this.mBitmap))
            {
                this.mSrcData = mLockTracker[this.mBitmap].mData;
                mLockTracker[this.mBitmap].mLockCount = mLockTracker[this.mBitmap].mLockCount + 1;
            }
            else
            {
                this.mSrcData = GltfUtility.LockBits(
                    this.mBitmap,
                    new Rectangle(0, 0, this.mWidth, this.mHeight),
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format32bppPArgb);
                mLockTracker.Add(this.mBitmap, new LockItem(this.mSrcData, 1));
            }

            this.mSrc = (int*)this.mSrcData.Scan0.ToPointer();
        }

        public void Unlock()
        {
            // Unlock on a bitmap that has no entry, for example after Clear, does nothing. Each
            // Lock needs exactly one Unlock, or the bits stay locked.
            if (mLockTracker.ContainsKey(this.mBitmap))
            {
                mLockTracker[this.mBitmap].mLockCount = mLockTracker[this.mBitmap].mLockCount - 1;
                if (mLockTracker[this.mBitmap].mLockCount == 0)
                {
                    this.mBitmap.UnlockBits(mLockTracker[this.mBitmap].mData);
                    mLockTracker.Remove(this.mBitmap);
                }
            }
        }

        public float mRotation
        {
            get { return this.mIRotation; }
            set
            {
                this.mIRotation = value;
                this.mRotationMat = Matrix34.BuildRotationMatrixZ(this.mRotation);
            }
        }

        public float mTileS
        {
            get { return this.mITileS; }
            set
            {
                this.mITileS = value;
                this.mScaleMat = Matrix34.BuildScaleMatrix(new Float3(this.mTileS, this.mTileT, 1));
            }
        }

        public float mTileT
        {
            get { return this.mITileT; }
            set
            {
                this.mITileT = value;
                this.mScaleMat = Matrix34.BuildScaleMatrix(new Float3(this.mTileS, this.mTileT, 1));
            }
        }

        /// <summary>
        /// Scales by the tile counts, adds the shift, rotates about the center (0.5, 0.5), then
        /// keeps only the fractional part, so the texture repeats and the pixel index stays inside
        /// the bitmap.
        /// </summary>
        private void TransformUV(ref float u, ref float v)
        {
            Float3 uv = new Float3(u, v, 0);
            uv = Matrix34.Transform(this.mScaleMat, uv);

            uv += new Float3(this.mShiftS, this.mShiftT, 0);
            uv += new Float3(-0.5f, -0.5f, 0);
            uv = Matrix34.Transform(this.mRotationMat, uv);
            uv += new Float3(0.5f, 0.5f, 0);

            u = uv.X;
            v = uv.Y;


            // Subtracting the floor also wraps negative values into [0, 1): u = 1.3 becomes 0.3
            // and u = -0.2 becomes 0.8.
            u = u - Convert.ToSingle(Math.Floor(u));
            v = v - Convert.ToSingle(Math.Floor(v));
        }

        private unsafe ShaderFloat4 SampleNone(float u, float v)
        {
            this.TransformUV(ref u, ref v);

            int x = (int)(u * this.mToBitmapSpace.X);
            int y = (int)(v * this.mToBitmapSpace.Y);

            // The row-major index has no stride term; this matches the 32-bit locked layout, where
            // each row is mWidth ints.
            Color c = Color.FromArgb(mSrc[y * this.mWidth + x]);

            return new ShaderFloat4(c.R * 1.0f / 255.0f,
                c.G * 1.0f / 255.0f,
                c.B * 1.0f / 255.0f,
                c.A * 1.0f / 255.0f);
        }

        /// <summary>
        /// The one-texel offsets are added before the transform, so under tiling or rotation they
        /// move along the transformed axes. A step past the edge wraps back to the first column or
        /// row.
        /// </summary>
        private ShaderFloat4 BilinearSample(float u, float v)
        {
            ShaderFloat4 q11 = this.SampleNone(u, v);
            ShaderFloat4 q21 = this.SampleNone(u + this.mToTextureSpace.X, v);

            ShaderFloat4 q12 = this.SampleNone(u, v + this.mToTextureSpace.Y);
            ShaderFloat4 q22 = this.SampleNone(u + this.mToTextureSpace.X, v + this.mToTextureSpace.Y);

            float tu = u, tv = v;
            this.TransformUV(ref tu, ref tv);
            // y1 holds the horizontal fraction: if tu * 255 is 10.25, y1 is 0.25 and rY1 = 0.25 *
            // q21 + 0.75 * q11. x1 below likewise weights the lower row rY2.
            float y1 = tu * this.mToBitmapSpace.X - (float)Math.Floor(tu * this.mToBitmapSpace.X);
            ShaderFloat4 rY1 = ShaderFloat4.Mix(q21, q11, y1);
            ShaderFloat4 rY2 = ShaderFloat4.Mix(q22, q12, y1);

            float x1 = tv * this.mToBitmapSpace.Y - (float)Math.Floor(tv * this.mToBitmapSpace.Y);
            return ShaderFloat4.Mix(rY2, rY1, x1);
        }

        public ShaderFloat4 Sample(float u, float v)
        {
            ShaderFloat4 sample;
            switch (this.mSampling)
            {
                case Sampling.Bilinear:
                    sample = this.BilinearSample(u, v) * this.mColorScale;
                    break;
                default:
                    sample = this.SampleNone(u, v) * this.mColorScale;
                    break;
            }

            // Only r, g and b are raised: with a gamma of 2.2, a channel of 0.5 becomes about
            // 0.218.
            if (!GltfUtility.IsSameValue(this.mGammaCorrection, 1.0f))
            {
                sample = sample.Pow(this.mGammaCorrection);
            }

            return sample;
        }

        /// <summary>
        /// Changes mColorScale in place. Every later sample is multiplied by it channel by channel,
        /// alpha included, before gamma is applied.
        /// </summary>
        public void SetColorScale(float r, float g, float b, float a = 1.0f)
        {
            this.mColorScale.r = r;
            this.mColorScale.g = g;
            this.mColorScale.b = b;
            this.mColorScale.a = a;
        }
    }
}
