/*
 * Converts environment, background and sun settings into an EnvironmentData, and also builds a
 * floor mesh and a sun rotation angle. CreateEnvironmentData resolves the lighting image, and for
 * image backgrounds the background image, through ImageUtils.TryResolveOrExtractImage. It then
 * sets floor shadow, reflection and shape, and picks the background by backgroundType. A graduated
 * background uses a PNG that CreateGradientTexture writes to the temp folder. Sunlight values,
 * when given, are applied last and overwrite the name and rotation set before.
 */
using CommonResource = Daldarix.LocalizationResources.CommonResources.CommonResource;
using ImportResource = Daldarix.LocalizationResources.ImportResources.ImportResource;

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.SolidWorksUtils
{
    /// <summary>
    /// FileName and SWInstallDir go with each image name to ImageUtils.TryResolveOrExtractImage.
    /// </summary>
    public class EnvironmentProps
    {
        // Background
        public string BackgroundEnvImage;
        public string BackgroundImage;
        public string FileName;
        public bool FitToSWWindow;

        // Floor
        public bool FloorShadows;
        public bool FloorReflections;
        public bool FlattenFloor;
        public float EnvironmentSize;
        public float EnvironmentRotation;

        // Local
        public string SWInstallDir;
        /// <summary>
        /// Background colors hold channels from 0 to 1, which CreateGradientTexture scales by 255;
        /// BackgroundColor2 is read only for a graduated background.
        /// </summary>
        public Float3 BackgroundColor1;
        public Float3 BackgroundColor2;
        public BackgroundType backgroundType;
    }

    /// <summary>
    /// CreateEnvironmentData copies these onto the environment only when an instance is passed;
    /// Rotation then replaces EnvironmentRotation, and only year through second of dateTime are
    /// used.
    /// </summary>
    public class SunlightProps
    {
        public double TimeZoneUtcOffset;
        public double NorthLatitude;
        public double EastLongitude;
        public double Haze;
        public double SunDia;
        public double SkyGamma;
        public byte GroundColorR;
        public byte GroundColorG;
        public byte GroundColorB;
        public float SunIntensity;
        public float Rotation;
        public DateTime dateTime;
    }

    public static class EnvironmentUtils
    {
        /// <summary>
        /// Draws a 256 × 256 vertical gradient with color1 at the top and color2 at the bottom,
        /// saves it as PNG and returns a texture pointing at it, or null on an IOException. A
        /// channel of 0.5 becomes (int)127.5 = 127. Channels outside 0 to 1 make Color.FromArgb
        /// throw an ArgumentException, which is not caught.
        /// </summary>
        public static TextureData CreateGradientTexture(Float3 color1, Float3 color2)
        {
            try
            {
                LinearGradientBrush linGrBrush = new LinearGradientBrush(new Point(0, 0),
                    new Point(0, 255),
                    Color.FromArgb(255, (int)(color1.X * 255.0f), (int)(color1.Y * 255.0f), (int)(color1.Z * 255.0f)),
                    Color.FromArgb(255, (int)(color2.X * 255.0f), (int)(color2.Y * 255.0f), (int)(color2.Z * 255.0f)));

                Bitmap bmp = new Bitmap(256, 256);
                Graphics gfx = Graphics.FromImage(bmp);
                gfx.FillRectangle(linGrBrush, 0, 0, 256, 256);

                // The name is fixed, so each call overwrites the previous file and earlier
                // textures then point at the new image.
                string tempFile = Path.Combine(Path.GetTempPath(), "NorvaTra-Import-BGGradientTemp.png");
                bmp.Save(tempFile, System.Drawing.Imaging.ImageFormat.Png);

                return new TextureData { Source = new Uri(tempFile) };
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static EnvironmentData CreateEnvironmentData(EnvironmentProps envProps, SunlightProps sunlightProps, IUserTextureImageAccessor userTextureImageAccessor)
        {
            var env = new EnvironmentData();

            // The lighting texture is assigned even when the image does not resolve; its Source
            // then stays unset, and env.Name is not taken from it.
            TextureData IBLImage = new TextureData() { };
            var IBLUri = ImageUtils.TryResolveOrExtractImage(envProps.BackgroundEnvImage, envProps.FileName, envProps.SWInstallDir, false, userTextureImageAccessor);

            if (IBLUri is Uri fileUri)
            {
                IBLImage.Source = fileUri;
                env.Name = Path.GetFileNameWithoutExtension(fileUri.LocalPath);
            }
            env.EnvironmentTextureData = IBLImage;

            env.EnableGroundShadow = envProps.FloorShadows;
            // Shadow intensity is 1 whether or not floor shadows are on.
            env.ShadowIntensity.DefaultValue = 1.0f;

            if (envProps.FloorReflections)
            {
                env.ReflectionEnabled.DefaultValue = true;
                env.Reflectivity.DefaultValue = 0.6f;
                env.ReflectionRoughness.DefaultValue = 0.05f;
            }
            else
            {
                env.ReflectionEnabled.DefaultValue = false;
                env.Reflectivity.DefaultValue = 0f;
                env.ReflectionRoughness.DefaultValue = 0f;
            }

            bool isFlattenFloor = envProps.FlattenFloor;

            env.Type = isFlattenFloor == true ?
                        EnvironmentData.EnvironmentType.SemiSpherical :
                        EnvironmentData.EnvironmentType.Spherical;
            // Radius is set only for the semi-spherical type; the spherical type keeps the
            // default. EnvironmentSize 2.54 gives 0.01 × 2.54 / 0.0254 = 1.0.
            if (isFlattenFloor)
            {
                const float METERS_IN_INCHES = 0.0254f;
                env.Radius.DefaultValue = 0.01f * envProps.EnvironmentSize / METERS_IN_INCHES;
            }
            env.ImageCenterHeight.DefaultValue = 0;

            env.Rotation.DefaultValue = envProps.EnvironmentRotation;

            // None uses opaque white and Plain uses BackgroundColor1 at alpha 1, both shown only
            // in the environment. Graduated and Image set a background plate, UseEnvironment only
            // clears ShowInEnvironmentOnly, and other values change nothing.
            switch (envProps.backgroundType)
            {
                case BackgroundType.BackgroundType_None:
                    env.BackgroundColor.DefaultValue = new Float4(1f, 1f, 1f, 1f);
                    env.ShowInEnvironmentOnly = true;
                    break;
                case BackgroundType.BackgroundType_Plain:
                    env.BackgroundColor.DefaultValue = new Float4(envProps.BackgroundColor1, 1f);
                    env.ShowInEnvironmentOnly = true;
                    break;
                case BackgroundType.BackgroundType_Graduated:
                    {
                        // A null result from an IOException becomes the plate texture as it is.
                        TextureData BGImage = CreateGradientTexture(envProps.BackgroundColor1, envProps.BackgroundColor2);

                        env.BackgroundPlateTextureData = BGImage;
                        env.BackgroundPlateName = "Gradient";
                        env.BackgroundPlateFitToCamera = envProps.FitToSWWindow;
                        env.ShowInEnvironmentOnly = false;
                    }
                    break;
                case BackgroundType.BackgroundType_Image:
                    {
                        TextureData bgImage = new TextureData() { };

                        var bgUri = ImageUtils.TryResolveOrExtractImage(envProps.BackgroundImage, envProps.FileName, envProps.SWInstallDir, false, userTextureImageAccessor);

                        // If the image does not resolve, no plate texture or name is set, yet
                        // ShowInEnvironmentOnly is still cleared and the fit flag set.
                        if (bgUri is Uri bgFileUri)
                        {
                            bgImage.Source = bgFileUri;
                            env.BackgroundPlateTextureData = bgImage;
                            env.BackgroundPlateName = Path.GetFileNameWithoutExtension(bgFileUri.LocalPath);
                        }

                        env.ShowInEnvironmentOnly = false;
                        env.BackgroundPlateFitToCamera = envProps.FitToSWWindow;
                    }
                    break;
                case BackgroundType.BackgroundType_UseEnvironment:
                    env.ShowInEnvironmentOnly = false;
                    break;
                default:
                    break;
            }

            if (sunlightProps != null)
            {
                // Formatting with an empty argument fills the resource's placeholder, if any, with
                // nothing, and Trim drops the spaces left at either end.
                env.Name = String.Format(CommonResource.C_Sunlight, "").Trim();
                env.TimeZoneUtcOffset = sunlightProps.TimeZoneUtcOffset;
                env.NorthLatitude = sunlightProps.NorthLatitude;
                env.EastLongitude = sunlightProps.EastLongitude;
                env.Haze = sunlightProps.Haze;
                env.SkyGamma = sunlightProps.SkyGamma;
                env.SunDia = sunlightProps.SunDia;
                env.SetSunTime(sunlightProps.dateTime.Year, sunlightProps.dateTime.Month, sunlightProps.dateTime.Day,
                    sunlightProps.dateTime.Hour, sunlightProps.dateTime.Minute, sunlightProps.dateTime.Second);
                env.GroundColorR = sunlightProps.GroundColorR;
                env.GroundColorG = sunlightProps.GroundColorG;
                env.GroundColorB = sunlightProps.GroundColorB;
                env.SunIntensity.DefaultValue = sunlightProps.SunIntensity;
                env.Rotation.DefaultValue = sunlightProps.Rotation;
            }

            return env;
        }

        /// <summary>
        /// Builds a square floor of side 2 × floorRadius at height floorPoint.Y, as two triangles
        /// with up-facing normals, texture coordinates from -1 to 1 and one material for both. Each
        /// corner is offset by floorPoint before the rotation about Y by minus floorRotation, so a
        /// nonzero rotation also swings the center about the Y axis.
        /// </summary>
        public static MeshData CreateEnvFloorMesh(float floorRotation, Float3 floorPoint, float floorRadius, MaterialData floorMat)
        {
            const int verticesPerPoly = 4;
            const int numPolys = 2;
            MeshData floorMesh = new MeshData(verticesPerPoly, numPolys);
            GeometryLayerData layerData = new GeometryLayerData();

            floorMesh.GeometryLayerData.Add(layerData);

            float xTrans = floorPoint.X;
            float yTrans = floorPoint.Y;
            float zTrans = floorPoint.Z;

            Matrix34 RotMatrix = Matrix34.BuildRotationMatrixY(floorRotation * -1f);

            // With floorRadius 1 and floorPoint at the origin, vertices 0 to 3 sit at (x, z) =
            // (-1,-1), (-1,1), (1,-1) and (1,1).
            floorMesh.Vertices.Add(Matrix34.Transform3x3(RotMatrix, new Float4(-floorRadius + xTrans, yTrans, -floorRadius + zTrans, 1.0f)));
            floorMesh.Vertices.Add(Matrix34.Transform3x3(RotMatrix, new Float4(-floorRadius + xTrans, yTrans, floorRadius + zTrans, 1.0f)));
            floorMesh.Vertices.Add(Matrix34.Transform3x3(RotMatrix, new Float4(floorRadius + xTrans, yTrans, -floorRadius + zTrans, 1.0f)));
            floorMesh.Vertices.Add(Matrix34.Transform3x3(RotMatrix, new Float4(floorRadius + xTrans, yTrans, floorRadius + zTrans, 1.0f)));

            layerData.Normals = new LayerElementData<Float4>(LayerMappingModeType.None, LayerReferenceModeType.Direct);

            layerData.Normals.Data.Capacity = verticesPerPoly;

            layerData.Normals.Data.Add(new Float4(0.0f, 1.0f, 0.0f, 1.0f));
            layerData.Normals.Data.Add(new Float4(0.0f, 1.0f, 0.0f, 1.0f));
            layerData.Normals.Data.Add(new Float4(0.0f, 1.0f, 0.0f, 1.0f));
            layerData.Normals.Data.Add(new Float4(0.0f, 1.0f, 0.0f, 1.0f));

            layerData.TextureCoordinates = new LayerElementData<Float2>(LayerMappingModeType.None, LayerReferenceModeType.Direct);

            layerData.TextureCoordinates.Data.Capacity = verticesPerPoly;

            layerData.TextureCoordinates.Data.Add(new Float2(-1.0f, -1.0f));
            layerData.TextureCoordinates.Data.Add(new Float2(1.0f, -1.0f));
            layerData.TextureCoordinates.Data.Add(new Float2(1.0f, 1.0f));
            layerData.TextureCoordinates.Data.Add(new Float2(-1.0f, 1.0f));

            layerData.Materials = new LayerElementData<MaterialData>(LayerMappingModeType.AllSame, LayerReferenceModeType.Direct);

            layerData.Materials.Data.Capacity = 1;
            layerData.Materials.Data.Add(floorMat);

            PolygonData polygon1 = new PolygonData();
            PolygonData polygon2 = new PolygonData();

            // Triangles 0-1-2 and 1-3-2 share the edge from vertex 1 to vertex 2, the square's
            // diagonal.
            polygon1.VertexIndices.Add(0);
            polygon1.VertexIndices.Add(1);
            polygon1.VertexIndices.Add(2);

            polygon2.VertexIndices.Add(1);
            polygon2.VertexIndices.Add(3);
            polygon2.VertexIndices.Add(2);

            floorMesh.Polygons.Add(polygon1);
            floorMesh.Polygons.Add(polygon2);

            return floorMesh;
        }

        /// <summary>
        /// Returns the angle of (x, z) in radians, measured from +Z toward +X and moved from
        /// Atan2's range into 0 to 2π. For example, x -1 and z 0 give -π/2, returned as 3π/2 ≈
        /// 4.712, and x and z both 0 give 0.
        /// </summary>
        public static float GetSunlightRotation(float x, float z)
        {
            float sunAEDAzimuth = (float)Math.Atan2(x, z);
            if (sunAEDAzimuth < 0)
                sunAEDAzimuth += 2.0f * ((float)Math.PI);
            return sunAEDAzimuth;
        }
    }
}
