/*
 * Deduplicates generated texture files and detects identical images. GltfTextureBank maps a string
 * key to a file name, so a combination that was already written can reuse its file. The key is
 * built from up to two textures, a color factor, a scalar factor and a suffix, using IDs taken
 * from the scene's bitmap and transform banks, so those banks must stay consistent with the keys
 * already stored. GltfTextureFingerprint hashes a sparse sample of a bitmap's pixels with MD5, and
 * compares two fingerprints by size and hash.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using System.Linq;
using System.Collections.Generic;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfTextureBank
    {
        private GltfScene mScene;

        /// <summary>
        /// Maps a key, either built by ComputeHash or supplied by the caller, to the file name
        /// first stored under it.
        /// </summary>
        private Dictionary<string, string> mBank = null;
        public GltfTextureBank(GltfScene scene)
        {
            mScene = scene;
            mBank = new Dictionary<string, string>();
        }
        public void Clear()
        {
            mBank.Clear();
        }

        /// <summary>
        /// Builds a key such as "3_0-5_1-2551270-127-suffix". It holds the bitmap and transform IDs
        /// of each texture (-1 for a null texture), then the three factor1 components and factor2,
        /// each scaled by 255, cast to byte and written back to back. Example: factor1 (1, 0.5, 0)
        /// gives 255, 127 and 0, written as "2551270". Calling it also adds any unseen tiling,
        /// offset or rotation to the scene's transform bank.
        /// </summary>
        private string ComputeHash(TextureData tex1, TextureData tex2, Float3 factor1, float factor2, string postFix)
        {
            string filename1 = "";
            if (tex1 != null)
                filename1 = GltfUtility.GetTexturePath(tex1);
            string filename2 = "";
            if (tex2 != null)
                filename2 = GltfUtility.GetTexturePath(tex2);

            int bitmapID1 = -1;
            if (tex1 != null)
                bitmapID1 = mScene.mBitmapBank.GetBitmapID(tex1.guid, filename1);
            int bitmapID2 = -1;
            if (tex2 != null)
                bitmapID2 = mScene.mBitmapBank.GetBitmapID(tex2.guid, filename2);
            int transID1 = -1;
            if (tex1 != null)
                transID1 = mScene.mTransformBank.GetID(new Float2(tex1.TileS, tex1.TileT), new Float2(tex1.ShiftS, tex1.ShiftT), tex1.Rotation);
            int transID2 = -1;
            if (tex2 != null)
                transID2 = mScene.mTransformBank.GetID(new Float2(tex2.TileS, tex2.TileT), new Float2(tex2.ShiftS, tex2.ShiftT), tex2.Rotation);


            string sFactor = ((byte)(factor1.X * 255)).ToString() + ((byte)(factor1.Y * 255)).ToString() + ((byte)(factor1.Z * 255)).ToString();
            string sFactor2 = ((byte)(factor2 * 255)).ToString();
            return bitmapID1.ToString() + "_" + transID1.ToString() + "-" + bitmapID2.ToString() + "_" + transID2.ToString() + "-" + sFactor + "-" + sFactor2 + "-" + postFix;
        }
        /// <summary>
        /// Returns null when no file has been stored for this combination.
        /// </summary>
        public string GetFile(TextureData tex1, TextureData tex2, Float3 factor1, float factor2, string postFix = "")
        {
            string filename = null;
            string hash = ComputeHash(tex1, tex2, factor1, factor2, postFix);
            if (mBank.ContainsKey(hash))
            {
                filename = mBank[hash];
            }

            return filename;
        }
        public string GetFile(string hash)
        {
            string filename = null;
            if (mBank.ContainsKey(hash))
            {
                filename = mBank[hash];
            }

            return filename;
        }

        /// <summary>
        /// The first file stored under a key is kept; later adds with the same key are ignored.
        /// </summary>
        public void AddFile(string filename, TextureData tex1, TextureData tex2, Float3 factor1, float factor2, string postFix = "")
        {
            string hash = ComputeHash(tex1, tex2, factor1, factor2, postFix);
            if (!mBank.ContainsKey(hash))
            {
                mBank[hash] = filename;
            }
        }
        public void AddFile(string filename, string hash)
        {
            if (!mBank.ContainsKey(hash))
            {
                mBank[hash] = filename;
            }
        }
    }

    public class GltfTextureFingerprint
    {
        private int mWidth;
        private int mHeight;
        private byte[] mHash;
        public string mFilename = "";
        /// <summary>
        /// Samples texels evenly across the image, treated as one flat run of 32-bit pixels, with
        /// mTextureFingerprintCoverage read as a percentage of the pixel count. Example: a 100x100
        /// image with coverage 10 gives imgSize 9999, texels 999 and a step of 40 bytes, so every
        /// tenth pixel contributes its 4 bytes. Both counts are floored at 1, so a 1x1 image hashes
        /// its single pixel.
        /// </summary>
        public unsafe GltfTextureFingerprint(System.Drawing.Bitmap bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            mWidth = width;
            mHeight = height;
            int imgSize = width * height - 1;
            if (imgSize < 1)
                imgSize = 1;

            int texels = imgSize * GltfOptions.mTextureFingerprintCoverage / 100;
            if (texels < 1)
                texels = 1;
            // Shifting left by 2 turns a step counted in pixels into a step in bytes for 4-byte
            // pixels.
            int step = (imgSize / texels) << 2;
            System.Drawing.Imaging.BitmapData bData = GltfUtility.LockBits(bmp, new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            byte* pTexels = (byte*)bData.Scan0.ToPointer();

            System.Collections.Generic.List<byte> values = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < texels; i++)
            {
                values.Add(*(pTexels + 0));
                values.Add(*(pTexels + 1));
                values.Add(*(pTexels + 2));
                values.Add(*(pTexels + 3));
                pTexels += step;
            }
            byte[] totalHashDataArray = values.ToArray();


            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                mHash = md5.ComputeHash(totalHashDataArray);
            }

            bmp.UnlockBits(bData);
        }

        /// <summary>
        /// Two fingerprints match only when width, height and every MD5 byte are equal; mFilename
        /// plays no part.
        /// </summary>
        public bool Compare(GltfTextureFingerprint other)
        {
            if (this.mWidth != other.mWidth)
                return false;
            if (this.mHeight != other.mHeight)
                return false;
            if (this.mHash.Length != other.mHash.Length)
                return false;

            for (int i = 0; i < this.mHash.Length; i++)
            {
                if (this.mHash[i] != other.mHash[i])
                    return false;
            }
            return true;
        }
    }
}
