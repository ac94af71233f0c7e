/*
 * Turns a glass source material into a glTF material in two passes. Convert builds a metallic,
 * blended base colour whose alpha rises with darker glass colour, with the refraction index and,
 * for two-sided glass, with lower colour density. It then attaches colour, normal and optional
 * specular-glossiness textures. For two-sided glass with vertices, ConvertVertexColors renders
 * near and far depth from six orthographic views around the mesh bounds and turns each view's
 * thickness into a grey tile of a 3-by-4 cube cross. It recolours the cross with the glass colour,
 * using thickness as alpha, saves it and points the base colour texture at it. ConvertVertexColors
 * relies on Convert having run first, because it replaces Convert's texture ID and patches the
 * extension Convert added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

using Daldarix.ImportExport.GltfExporter.Shaders;


namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialGlass
    {

        /// <summary>
        /// Returns false and leaves the material untouched unless its source is GlassMaterialData;
        /// otherwise fills colour, roughness, metallic, alpha mode and texture IDs and returns
        /// true.
        /// </summary>
        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool didConversion = false;
            GlassMaterialData srcMat = material.mSource as GlassMaterialData;
            if (srcMat != null)
            {
                // Darker glass starts with a higher value: a luminance of 0.5 leaves 0.5, which
                // the branch below maps to 0.3 for one-sided glass or 0.4 for two-sided glass.
                float alpha = 1.0f - GltfUtility.ColorLuminance(srcMat.GlassColor.DefaultValue);
                if (srcMat .TwoSidedRendering )
                {
                    alpha = 0.3f + (alpha * 0.2f);
                }
                else
                {
                    alpha = 0.2f + (alpha * 0.2f);
                }
                float fresnel = GltfUtility.Schlick(srcMat.IndexOfRefractionIn.DefaultValue);
                // Up to 0.2 more opacity comes from GltfUtility.Schlick of the refraction index; a
                // Schlick result of 0.04 adds 0.008.
                alpha += fresnel * 0.2f;

                if (srcMat.TwoSidedRendering)
                {
                    // Maps colour density linearly from the range 0.01..50 onto 1..0, so density
                    // 0.01 adds the full 0.2 and density 50 adds nothing; densities outside that
                    // range give a term outside 0..1.
                    float absorption = 1.0f - ((srcMat.ColorDensity.DefaultValue - 0.01f) * (1.0f / (50.0f - 0.01f)));
                    alpha += absorption * 0.2f;
                }
                // RGB comes straight from the glass colour, and the computed alpha replaces the
                // colour's own.
                material.mBaseColor = new Float4(srcMat.GlassColor.DefaultValue.XYZ, alpha);
                if (srcMat.TwoSidedRendering )
                {
                    // Two-sided glass is darkened in HSV value by its opacity, so alpha 0.6 keeps
                    // 40% of the brightness while hue and saturation stay the same.
                    Hsv temp = Hsv.FromRGB(material.mBaseColor.XYZ);
                    temp.V *= (1.0f - alpha);
                    Float3 newColor = new Float3();
                    temp.ToRGB(ref newColor);
                    material.mBaseColor = new Float4(newColor, alpha);
                }
                // Roughness is doubled before the plastic curve is applied, and metallic is forced
                // to 1 for every glass material.
                material.mRoughnessFactor = MappingCurves.PlasticRoughness(srcMat.Roughness.DefaultValue * 2.0f);
                material.mMetallicFactor = 1.0f;

                material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;

                // mBaseColor is passed by ref, so the helper may rewrite it; the extension below
                // copies mBaseColor only after this call and so picks up that result.
                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, srcMat.DiffuseTextureData, srcMat.TransparencyTextureData, material.mBaseColor.XYZ, alpha, scene, ref material.mBaseColor);
                material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, srcMat.BumpTextureData, true, scene);

                // The specular-glossiness extension is added only when a specular texture exists.
                // Its glossiness is one minus the roughness set above, so roughness must be
                // assigned first. ConvertVertexColors later looks for this extension.
                if (srcMat.SpecularTextureData != null)
                {
                    GltfSpecularGlossinessMaterialExtension sg = new GltfSpecularGlossinessMaterialExtension();
                    sg.mDiffuseFactor = material.mBaseColor;
                    sg.mDiffuseFactorTextureID = material.mBaseColorTextureID;

                    sg.mSpecularFactor = new Float3(1.0f, 1.0f, 1.0f);
                    sg.mGlossinessFactor = (1.0f - material.mRoughnessFactor);
                    sg.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, srcMat.SpecularTextureData, null, srcMat.GlassColor.DefaultValue.XYZ, sg.mGlossinessFactor, srcMat.IndexOfRefractionIn.DefaultValue, scene);
                    material.mExtensions.Add(sg);
                }

                didConversion = true;
            }

            return didConversion;
        }

        /// <summary>
        /// Builds one cube-face bitmap from the shader's near and far depth buffers. Depths from
        /// both buffers, skipping NaN entries, set a shared min and max, so each pixel's normalised
        /// thickness is relative to this face. With min 2, max 6, near 3 and far 5, the pixel gets
        /// (0.75 - 0.25) * 255 = 127 in all three channels. Pixels where either buffer is NaN are
        /// not written. Rows are written bottom-up, so buffer row 0 lands on the last bitmap row.
        /// </summary>
        private unsafe static Bitmap ExtractDepthDelta(VertexShaderDepthMap shader, GltfMaterial material)
        {
            Bitmap bmp = GltfTextureOps.CreateBitmap(shader.mWidth, shader.mHeight);
            System.Drawing.Imaging.BitmapData bmpData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, shader.mWidth, shader.mHeight), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);

            int* scan0 = (int*)bmpData.Scan0.ToPointer();
            // Stride is in bytes; dividing by 4 turns it into a count of 32-bit ints, because the
            // code treats each pixel as one int.
            int stride = bmpData.Stride / 4;

            int size = shader.mWidth * shader.mHeight;
            float minValue = float.MaxValue;
            float maxValue = float.MinValue;
            for (int i = 0; i < size; ++i)
            {
                if (!float.IsNaN(shader.mZbufferNear[i]))
                {
                    if (shader.mZbufferNear[i] < minValue)
                    {
                        minValue = shader.mZbufferNear[i];
                    }
                    if (shader.mZbufferNear[i] > maxValue)
                    {
                        maxValue = shader.mZbufferNear[i];
                    }
                }
                if (!float.IsNaN(shader.mZbufferFar[i]))
                {
                    if (shader.mZbufferFar[i] < minValue)
                    {
                        minValue = shader.mZbufferFar[i];
                    }
                    if (shader.mZbufferFar[i] > maxValue)
                    {
                        maxValue = shader.mZbufferFar[i];
                    }
                }
            }

            float rangeInv = 1.0f / (maxValue - minValue);

            GlassMaterialData srcMat = material.mSource as GlassMaterialData;
            float density = srcMat.ColorDensity.DefaultValue;

            for (int i = 0; i < shader.mHeight; ++i)
            {
                int offBase = i * shader.mWidth;
                for (int j = 0; j < shader.mWidth; ++j)
                {
                    int srcOff = offBase + j;
                    float n = shader.mZbufferNear[srcOff];
                    float f = shader.mZbufferFar[srcOff];
                    if (!(float.IsNaN(n)) && !(float.IsNaN(f)))
                    {
                        n = (n - minValue) * rangeInv;
                        f = (f - minValue) * rangeInv;
                        byte depth = (byte)((f - n) * 255.0f);
                        int* pPixel = scan0 + (((shader.mHeight - 1) - i) * stride + j);
                        byte r = depth;
                        byte g = depth;
                        byte b = depth;
                        byte alpha = 255;
                        *pPixel = System.Drawing.Color.FromArgb(alpha, r, g, b).ToArgb();
                    }
                }
            }

            bmp.UnlockBits(bmpData);
            return bmp;
        }

        /// <summary>
        /// Rewrites every pixel of the cube cross. The red channel, which ExtractDepthDelta filled
        /// with thickness, becomes alpha, and RGB becomes the glass colour scaled from 0..1 to
        /// 0..255. Pixels that no face wrote also get the glass colour, with whatever red value
        /// they held as their alpha.
        /// </summary>
        private unsafe static void DepthToColoredAlpha(ref Bitmap cube, Float3 color)
        {
            System.Drawing.Imaging.BitmapData cubeData = GltfUtility.LockBits(cube, new Rectangle(0, 0, cube.Width, cube.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, cube.PixelFormat);

            int* scan0 = (int*)cubeData.Scan0.ToPointer();
            int stride = cubeData.Stride / 4;

            for (int i = 0; i < cube.Height; ++i)
            {
                for (int j = 0; j < cube.Width; ++j)
                {
                    int* pPixelCube = scan0 + (i * stride + j);
                    System.Drawing.Color pixCube = System.Drawing.Color.FromArgb(*pPixelCube);
                    byte a = pixCube.R;
                    byte r = (byte)(color.X * 255.0f);
                    byte g = (byte)(color.Y * 255.0f);
                    byte b = (byte)(color.Z * 255.0f);
                    *pPixelCube = System.Drawing.Color.FromArgb(a, r, g, b).ToArgb();
                }
            }

            cube.UnlockBits(cubeData);
        }

        /// <summary>
        /// Draws the face at (x, y) with SourceCopy, so the face's pixels, alpha included, replace
        /// the cube's pixels instead of blending over them.
        /// </summary>
        private static void CopyFace(ref Bitmap cube, Bitmap face, int x, int y)
        {
            Graphics gfx = Graphics.FromImage(cube);
            gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            gfx.DrawImage(face, new Point(x, y));
        }

        /// <summary>
        /// Returns false for non-glass sources and true otherwise, including for one-sided glass
        /// and for meshes without vertices, where nothing is rendered.
        /// </summary>
        public static bool ConvertVertexColors(GltfScene scene, MeshData data, GltfMaterial material, Matrix34 objectToWorld)
        {
            bool didConversion = false;

            GlassMaterialData srcMat = material.mSource as GlassMaterialData;
            if (srcMat != null)
            {
                if (srcMat.TwoSidedRendering == false)
                {
                    // Not two sided, we don't need to encode any info.
                    return true;
                }

                // Only do this for two-sided materials.
                List<Float4> vertices = data.Vertices;
                if (vertices != null && vertices.Count > 0)
                {
                    GltfBoundingBox bb = new GltfBoundingBox();
                    // The bounding box of the mesh vertices supplies the centre and size used to
                    // place the orthographic cameras.
                    foreach (Float4 vec in vertices)
                    {
                        bb.AddPoint(vec.XYZ);
                    }
                    bb.ComputeCentroid();

                    float maxSize = bb.mMaxSize;

                    // Each face is 256x256, and the cross is 3 tiles wide and 4 tall (768x1024).
                    // In UV terms one tile is a third of the width and a quarter of the height, so
                    // uvScale is (1/3, 1/4).
                    int width = 256;
                    int height = 256;
                    int textureWidth = width * 3;
                    int textureHeight = height * 4;

                    Bitmap bmp = GltfTextureOps.CreateBitmap(textureWidth, textureHeight);

                    float uvScaleX = (float)width / textureWidth;
                    float uvScaleY = (float)height / textureHeight;

                    VertexShaderDepthMap shader = new VertexShaderDepthMap(data, objectToWorld);
                    shader.mCenter = bb.mCentroid;
                    shader.mOrthoSpan = maxSize * 0.5f;
                    shader.mNoShading = true;
                    shader.uvScale = new Float2(uvScaleX, uvScaleY);

                    // Each view sets the eye half the bounding size from the centroid along one
                    // axis, sets uvOffset to the tile's corner in UV units, renders, and copies
                    // the face into the same tile in pixels. This first view goes to column 1, row
                    // 2, at UV offset (1/3, 2/4).
                    shader.mEye = bb.mCentroid + new Float3(0.0f, 0.0f, -maxSize * 0.5f);
                    shader.uvOffset = new Float2(uvScaleX, uvScaleY * 2);
                    shader.Render(width, height);
                    Bitmap face = ExtractDepthDelta(shader, material);
                    CopyFace(ref bmp, face, width, height * 2);

                    shader.mEye = bb.mCentroid + new Float3(0.0f, 0.0f, maxSize * 0.5f);
                    shader.uvOffset = new Float2(uvScaleX, 0.0f);
                    shader.Render(width, height);
                    face = ExtractDepthDelta(shader, material);
                    CopyFace(ref bmp, face, width, 0);

                    shader.mEye = bb.mCentroid + new Float3(maxSize * 0.5f, 0.0f, 0.0f);
                    shader.uvOffset = new Float2(uvScaleX * 2, uvScaleY);
                    shader.Render(width, height);
                    face = ExtractDepthDelta(shader, material);
                    CopyFace(ref bmp, face, width * 2, height);

                    shader.mEye = bb.mCentroid + new Float3(-maxSize * 0.5f, 0.0f, 0.0f);
                    shader.uvOffset = new Float2(0.0f, uvScaleY);
                    shader.Render(width, height);
                    face = ExtractDepthDelta(shader, material);
                    CopyFace(ref bmp, face, 0, height);

                    // The two views along Y cannot use an up vector on the Y axis, so mUp is set
                    // to +Z here and to -Z for the next view. The four earlier views use whatever
                    // up vector the shader started with.
                    shader.mUp = new Float3(0.0f, 0.0f, 1.0f);
                    shader.mEye = bb.mCentroid + new Float3(0.0f, maxSize * 0.5f, 0.0f);
                    shader.uvOffset = new Float2(uvScaleX, uvScaleY);
                    shader.Render(width, height);
                    face = ExtractDepthDelta(shader, material);
                    CopyFace(ref bmp, face, width, height);

                    shader.mUp = new Float3(0.0f, 0.0f, -1.0f);
                    shader.mEye = bb.mCentroid + new Float3(0.0f, -maxSize * 0.5f, 0.0f);
                    shader.uvOffset = new Float2(uvScaleX, uvScaleY * 3);
                    shader.Render(width, height);
                    face = ExtractDepthDelta(shader, material);
                    CopyFace(ref bmp, face, width, height * 3);

                    int sciImageID = -1;
                    string filename = "";
                    try
                    {
                        // FinalizeGeometry runs once, after all six renders; each catch block only
                        // rethrows, so any failure ends the conversion with the original
                        // exception.
                        shader.FinalizeGeometry();
                    }
                    catch (Exception e)
                    {
                        string exceptionMessage = e.Message;
                        throw;
                    }

                    try
                    {
                        // Colour and alpha are written only after all six faces are in place,
                        // because this pass reads thickness from the red channel.
                        DepthToColoredAlpha(ref bmp, srcMat.GlassColor.DefaultValue.XYZ);
                    }
                    catch (Exception e)
                    {
                        string exceptionMessage = e.Message;
                        throw;
                    }

                    try
                    {
                        // The name that SaveBitmap returns, rather than the requested asset
                        // filename, is the one registered as a scene texture.
                        filename = scene.GetTextureAssetFilename();
                        filename = GltfTextureOps.SaveBitmap(bmp, filename, false);
                    }
                    catch (Exception e)
                    {
                        string exceptionMessage = e.Message;
                        throw;
                    }

                    try
                    {
                        sciImageID = scene.AddTextureToScene(filename, null).mID;
                    }
                    catch (Exception e)
                    {
                        string exceptionMessage = e.Message;
                        throw;
                    }

                    // Lastly, add texture to SG channel in PBR
                    material.mBaseColorTextureID = sciImageID;
                    // Only the first specular-glossiness extension gets the new texture as its
                    // diffuse texture, matching the single extension that Convert adds when a
                    // specular texture exists.
                    if (srcMat.SpecularTextureData != null)
                    {
                        foreach (GltfExtension ext in material.mExtensions)
                        {
                            if (ext is GltfSpecularGlossinessMaterialExtension)
                            {
                                (ext as GltfSpecularGlossinessMaterialExtension).mDiffuseFactorTextureID = sciImageID;
                                break;
                            }
                        }
                    }
                }

                didConversion = true;

            }

            return didConversion;
        }
    }
}
