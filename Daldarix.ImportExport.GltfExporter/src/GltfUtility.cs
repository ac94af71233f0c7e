/*
 * Standalone helpers for the glTF exporter: quiet file deletion, turning a texture URI into a
 * local path, and file-name sanitizing with numbered unique asset names. They also cover float and
 * vector comparison with an absolute tolerance of 0.0001, min/max, lerp and clamp, color
 * luminance, gamma and clamping, Schlick reflectance, and bitmap locking. The texture-transform
 * checks build on the tolerance comparison; the other methods share no state and can be called in
 * any order.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public static class GltfUtility
    {
        /// <summary>
        /// Any exception, including a missing or locked file, is swallowed, so callers cannot tell
        /// whether the file was deleted.
        /// </summary>
        public static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch { }
        }

        /// <summary>
        /// Takes the URI's escaped absolute path, decodes escapes such as %20 to a space, and turns
        /// '/' into the platform's separator.
        /// </summary>
        public static string GetTexturePath(TextureData data)
        {
            return System.Uri.UnescapeDataString(data.Source.AbsolutePath).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Each platform-invalid character becomes '_', so the length is kept. Path separators are
        /// among those characters, so pass a bare name, not a path.
        /// </summary>
        public static string SanitizeFileName(string fileName)
        {
            var invalids = Path.GetInvalidFileNameChars();
            var newName = fileName;
            foreach (char invalid in invalids)
            {
                newName = newName.Replace(invalid, '_');
            }
            return newName;
        }

        /// <summary>
        /// Absolute tolerance, strictly below 0.0001: 1.00005 vs 1 counts as the same, 1.0002 vs 1
        /// does not, and a NaN on either side never does.
        /// </summary>
        public static bool IsSameValue(float value, float compareTo)
        {
            bool same = false;
            if (System.Math.Abs(compareTo - value) < 0.0001f)
            {
                same = true;
            }
            return same;
        }

        public static bool IsSameValue(Float3 value, Float3 compareTo)
        {
            return IsSameValue(value.X, compareTo.X) && IsSameValue(value.Y, compareTo.Y) && IsSameValue(value.Z, compareTo.Z);
        }

        public static bool IsSameValue(Float2 value, Float2 compareTo)
        {
            return IsSameValue(value.X, compareTo.X) && IsSameValue(value.Y, compareTo.Y);
        }

        public static bool IsSameValue(Float3 value, float compareTo)
        {
            return IsSameValue(value.X, compareTo) && IsSameValue(value.Y, compareTo) && IsSameValue(value.Z, compareTo);
        }

        /// <summary>
        /// Only X, Y and Z are compared here and in the next overload; W does not affect the
        /// result.
        /// </summary>
        public static bool IsSameValue(Float4 value, Float4 compareTo)
        {
            return IsSameValue(value.X, compareTo.X) && IsSameValue(value.Y, compareTo.Y) && IsSameValue(value.Z, compareTo.Z);
        }

        public static bool IsSameValue(Float4 value, float compareTo)
        {
            return IsSameValue(value.X, compareTo) && IsSameValue(value.Y, compareTo) && IsSameValue(value.Z, compareTo);
        }

        public static float Max3(float x, float y, float z)
        {
            float max = (x > y) ? x : y;
            return (max > z) ? max : z;
        }

        public static float Max3(Float3 xyz)
        {
            float max = (xyz.X > xyz.Y) ? xyz.X : xyz.Y;
            return (max > xyz.Z) ? max : xyz.Z;
        }

        public static float Min3(float x, float y, float z)
        {
            float min = (x < y) ? x : y;
            return (min < z) ? min : z;
        }

        public static float Min3(Float3 xyz)
        {
            float min = (xyz.X < xyz.Y) ? xyz.X : xyz.Y;
            return (min < xyz.Z) ? min : xyz.Z;
        }

        public static void Swap(ref int a, ref int b)
        {
            a = a ^ b;
            b = b ^ a;
            a = a ^ b;
        }

        /// <summary>
        /// The three weights add up to 1, so white (1,1,1) gives 1; the Float4 form ignores W.
        /// </summary>
        public static float ColorLuminance(Float3 color)
        {
            return color.X * 0.2125f + color.Y * 0.7154f + color.Z * 0.0721f;
        }

        public static float ColorLuminance(Float4 color)
        {
            return color.X * 0.2125f + color.Y * 0.7154f + color.Z * 0.0721f;
        }

        /// <summary>
        /// Each channel is raised to gamma, e.g. 0.5 with 2.2 gives about 0.218. Math.Pow returns
        /// NaN for a negative channel with a non-integer gamma, and the Float4 form passes W
        /// through.
        /// </summary>
        public static Float3 ColorGamma(Float3 value, float gamma = 2.2f)
        {
            return new Float3((float)System.Math.Pow(value.X, gamma), (float)System.Math.Pow(value.Y, gamma), (float)System.Math.Pow(value.Z, gamma));
        }

        public static Float4 ColorGamma(Float4 value, float gamma = 2.2f)
        {
            return new Float4((float)System.Math.Pow(value.X, gamma), (float)System.Math.Pow(value.Y, gamma), (float)System.Math.Pow(value.Z, gamma), value.W);
        }

        public static Float3 ColorClamp(Float3 value)
        {
            return new Float3(System.Math.Min(1, System.Math.Max(0, value.X)), System.Math.Min(1, System.Math.Max(0, value.Y)), System.Math.Min(1, System.Math.Max(0, value.Z)));
        }

        /// <summary>
        /// Unlike gamma and luminance, this form clamps W as well.
        /// </summary>
        public static Float4 ColorClamp(Float4 value)
        {
            return new Float4(System.Math.Min(1, System.Math.Max(0, value.X)), System.Math.Min(1, System.Math.Max(0, value.Y)), System.Math.Min(1, System.Math.Max(0, value.Z)), System.Math.Min(1, System.Math.Max(0, value.W)));
        }

        /// <summary>
        /// t is not clamped, so values outside 0..1 extrapolate; the (1-t)a + tb form returns
        /// exactly b at t = 1.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return (1.0f - t) * a + t * b;
        }

        public static Float3 Lerp(Float3 a, Float3 b, float t)
        {
            return a * (1.0f - t) + b * t;
        }

        /// <summary>
        /// When min exceeds max the result is max, e.g. Clamp(0.5, 1, 0) returns 0.
        /// </summary>
        public static float Clamp(float v, float min, float max)
        {
            return System.Math.Min(System.Math.Max(v, min), max);
        }

        /// <summary>
        /// Returns ((1 − ior) / (1 + ior))², the Schlick reflectance at normal incidence; ior 1.5
        /// gives 0.25 / 6.25 = 0.04.
        /// </summary>
        public static float Schlick(float ior)
        {
            float sqrt = (1.0f - ior);
            float add = (1.0f + ior);
            return (sqrt * sqrt) / (add * add);
        }

        public static float Distance(Float3 p1, Float3 p2)
        {
            float x = p2.X - p1.X;
            float y = p2.Y - p1.Y;
            float z = p2.Z - p1.Z;
            return (float)System.Math.Sqrt((x * x) + (y * y) + (z * z));
        }

        /// <summary>
        /// Passes the Bitmap.LockBits result through and rethrows any failure unchanged; the caller
        /// must call UnlockBits on the bitmap afterwards.
        /// </summary>
        public static System.Drawing.Imaging.BitmapData LockBits(System.Drawing.Bitmap bmp, System.Drawing.Rectangle rect, System.Drawing.Imaging.ImageLockMode lockmode, System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            System.Drawing.Imaging.BitmapData bmpData = null;
            try
            {
                bmpData = bmp.LockBits(rect, lockmode, pixelFormat);
            }
            catch (System.Exception)
            {
                throw;
            }
            return bmpData;
        }

        /// <summary>
        /// Null data means no transform. Otherwise the result is false only when rotation is 0,
        /// tiling is 1 and shift is 0 in both directions, within the 0.0001 tolerance.
        /// </summary>
        public static bool TextureHasTransform(TextureData data)
        {
            bool hasTransform = false;
            if (data != null)
            {
                hasTransform = true;
                if (GltfUtility.IsSameValue(data.Rotation, 0) &&
                   GltfUtility.IsSameValue(data.TileS, 1) &&
                   GltfUtility.IsSameValue(data.TileT, 1) &&
                   GltfUtility.IsSameValue(data.ShiftS, 0) &&
                   GltfUtility.IsSameValue(data.ShiftT, 0))
                {
                    hasTransform = false;
                }
            }
            return hasTransform;
        }

        /// <summary>
        /// If either texture is null they count as the same; otherwise all five transform values
        /// must match within tolerance.
        /// </summary>
        public static bool TexturesHaveSameTransform(TextureData data1, TextureData data2)
        {
            bool same = true;
            if (data1 != null && data2 != null)
            {
                if (!GltfUtility.IsSameValue(data1.Rotation, data2.Rotation) ||
                    !GltfUtility.IsSameValue(data1.TileS, data2.TileS) ||
                    !GltfUtility.IsSameValue(data1.TileT, data2.TileT) ||
                    !GltfUtility.IsSameValue(data1.ShiftS, data2.ShiftS) ||
                    !GltfUtility.IsSameValue(data1.ShiftT, data2.ShiftT))
                {
                    same = false;
                }
            }
            return same;
        }

        /// <summary>
        /// Builds directory + separator + name + "_" + a counter of at least four digits +
        /// extension, counting up from 0001 past every existing file. E.g. with out/tex_0001.png
        /// present, out/tex.png yields out/tex_0002.png; the given path itself is never checked.
        /// </summary>
        public static string GetAssetFileName(string path)
        {
            string noExtension = Path.GetDirectoryName(path);
            string noPath = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            int identifier = 0;
            string testString = noExtension + (Path.DirectorySeparatorChar) + noPath + "_" + (++identifier).ToString("0000") + extension;
            try
            {
                bool fileFound = false;
                do
                {
                    if (System.IO.File.Exists(testString) == true)
                    {
                        fileFound = true;
                        testString = noExtension + (Path.DirectorySeparatorChar) + noPath + "_" + (++identifier).ToString("0000") + extension;
                    }
                    else
                    {
                        fileFound = false;
                    }
                } while (fileFound == true);
            }
            catch (System.Exception)
            {
                throw;
            }
            return testString;
        }
    }
}
