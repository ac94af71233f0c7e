/*
 * Sets up a camera model from imported camera data. It places the camera with a look-at built from
 * the eye point, the centre of interest and the up vector, then copies the aspect ratio, the
 * underground setting and the projection settings. One overload first passes those points through
 * a coordinate-system matrix and supports orthographic cameras. The other uses the points as
 * given, also copies the name, and always makes a perspective camera. Both overloads do nothing
 * when the target camera is null.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Common.Import.Utility;
using bxcg = Daldarix.Common.Base.Types;

namespace Daldarix.Common.Import.PropertyRegistrars
{
    public static class CameraDataRegistrar
    {
        /// <summary>
        /// Use this when transforming file data into other coordinate systems
        /// </summary>
        public static void RegisterProperties(
            AnimatablePropertyDictionaries propertyDictionaries, CameraData cameraData, Matrix34 coordinateSystemMatrix,
            CameraDataModel cameraToInitialize)
        {
            if (cameraToInitialize != null)
            {
                Float3 eye = ExchangeBasicTypesConverter.Convert(cameraData.EyePoint);
                Float3 center = ExchangeBasicTypesConverter.Convert(cameraData.CenterOfInterestPoint);
                Float3 up = ExchangeBasicTypesConverter.Convert(cameraData.UpVector);

                Float3 transformedEye = coordinateSystemMatrix.Transform(eye);
                Float3 transformedCenter = coordinateSystemMatrix.Transform(center);
                // The up vector is a direction, so it goes through Transform3x3 rather than
                // Transform. It is then normalized, so any scale in the matrix does not change its
                // length before LookAt uses it.
                Float3 transformedUp = Float3.Normalize(coordinateSystemMatrix.Transform3x3(up));
                
                cameraToInitialize.LookAt(transformedEye, transformedCenter, transformedUp);
                // This must follow LookAt. It combines the pose that LookAt just built with a very
                // small rotation about X, and any Position set earlier would be replaced by
                // LookAt.
                cameraToInitialize.Position = bxcg.Matrix34.Multiply(cameraToInitialize.Position, bxcg.Matrix34.RotationX(0.000001f));
                cameraToInitialize.AspectRatio = ExchangeBasicTypesConverter.Convert(cameraData.AspectRatio);
                cameraToInitialize.AllowUnderGround = cameraData.AllowUnderGround;

                if (cameraData.IsOrthographic)
                {
                    cameraToInitialize.CameraType = CameraTypes.Ortho;
                    // The orthographic height is scaled by the length of the matrix's b vector, so
                    // it follows any scale in the coordinate system. For example, a height of 200
                    // with a b magnitude of 0.01 becomes 2.
                    cameraToInitialize.OrthoHeight = cameraData.OrthographicHeight * coordinateSystemMatrix.b.Magnitude();
                }
                else
                {
                    cameraToInitialize.CameraType = CameraTypes.Perspective;
                    // Only the default value of the vertical field of view is used here.
                    cameraToInitialize.PerspectiveVFieldOfView = cameraData.VerticalFieldOfView.DefaultValue;
                }

            }
        }


        /// <summary>
        /// This overload takes no coordinate-system matrix and no animation tables. The points stay
        /// in file coordinates, the up vector is passed to LookAt without normalizing, and the
        /// orthographic fields are never read.
        /// </summary>
        public static void RegisterProperties(CameraData cameraData, CameraDataModel cameraToInitialize)
        {
            if (cameraToInitialize != null)
            {
                cameraToInitialize.Name = cameraData.Name;
                Float3 eye = ExchangeBasicTypesConverter.Convert(cameraData.EyePoint);
                Float3 center = ExchangeBasicTypesConverter.Convert(cameraData.CenterOfInterestPoint);
                Float3 up = ExchangeBasicTypesConverter.Convert(cameraData.UpVector);

                cameraToInitialize.LookAt(eye, center, up);
                // The same tiny rotation about X is applied after LookAt, here with an angle of
                // 0.0000001.
                cameraToInitialize.Position = bxcg.Matrix34.Multiply(cameraToInitialize.Position, bxcg.Matrix34.RotationX(0.0000001f));
                cameraToInitialize.AspectRatio = ExchangeBasicTypesConverter.Convert(cameraData.AspectRatio);
                cameraToInitialize.AllowUnderGround = cameraData.AllowUnderGround;
                cameraToInitialize.CameraType = CameraTypes.Perspective;
                cameraToInitialize.PerspectiveVFieldOfView = cameraData.VerticalFieldOfView.DefaultValue;
            }
        }
    }
}
