using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using System;

using System.Drawing.Imaging;
using Image = System.Drawing.Image;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Converts decal projections, texture tile and shift values and angles between their stored
    /// and user-facing forms for planar, cylindrical and spherical mapping.
    /// </summary>
    public partial class DecalHelpers : IDecalHelpers
    {
        private readonly IAnimationCurrents animationCurrents;
        private readonly IAnimationAssetAccessor assetAccessor;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IDrawingManager drawingManager;
        private readonly IUiPositionChanger uiPositionChanger;
        private readonly IUiChanger uiChanger;
        private readonly IContext context;

        public DecalHelpers(IAnimationCurrents animationCurrents, IDrawingManager drawingManager,
            IProjectDrawingManager projectDrawingManager, IUiPositionChanger uiPositionChanger, IUiChanger uiChanger, IAnimationAssetAccessor assetAccessor, IContext context)
        {
            this.uiChanger = uiChanger;
            this.assetAccessor = assetAccessor;
            this.uiPositionChanger = uiPositionChanger;
            this.projectDrawingManager = projectDrawingManager;
            this.animationCurrents = animationCurrents;
            this.drawingManager = drawingManager;
            this.context = context;
        }

        /// <summary>
        /// Returns 1 when the decal has no texture or the asset is not a texture wrapper, so
        /// callers always get a usable ratio.
        /// </summary>
        private float GetAspectRatioOf(IDecalDataModel editingDataModel)
        {
            IInventoryTextureDataModel assetHandleDataModel = editingDataModel.Texture;
            if (assetHandleDataModel == null)
                return 1f;
            ITextureWrapper asset = assetAccessor.GetAsset(assetHandleDataModel) as ITextureWrapper;
            if (asset == null)
                return 1f;
            return asset.AspectRatio;
        }

        /// <summary>
        /// Builds a rotation that carries the projection's B axis onto +Z using the Rodrigues form
        /// R = I + [v]x + [v]x² / (1 + cos), then applies it to all four rows; returns false with
        /// identity when there is no drawing manager or part.
        /// </summary>
        public bool GetZNormalMatrix(IDecalDataModel editingDataModel, IProgressState progressState, bool preserveTangentSpace, out Matrix34 result)
        {
            result = Matrix34.Identity;
            if (drawingManager == null)
                return false;
            IPartInstanceDataModel part = editingDataModel.Part;
            if (part == null)
                return false;
            Matrix34 localSpaceProjection = editingDataModel.LocalSpaceProjection;
            Float3 normalized = localSpaceProjection.B.Normalize();
            Float3 vAxis = Float3.Cross(normalized, Float3.ZAxis);
            float num = Float3.Dot(normalized, Float3.ZAxis);
            // When B points exactly along -Z, 1 + cos would be 0 and the scale below would divide
            // by zero; forcing cos to 1 keeps the result finite.
            if (MathHelpers.FloatingEqual(num, -1f)) num = 1f;
            Matrix33 vX = new Matrix33(0.0f, -vAxis.z, vAxis.y, vAxis.z, 0.0f, -vAxis.x, -vAxis.y, vAxis.x, 0.0f);
            // This is identity plus the skew matrix [v]x, written out in one step.
            Matrix33 i = new Matrix33(1f, -vAxis.z, vAxis.y, vAxis.z, 1f, -vAxis.x, -vAxis.y, vAxis.x, 1f);
            Matrix33 lhv = Matrix33.Multiply(vX, vX);
            float scalar = 1f / (1f + num);
            Matrix33 rhv = Matrix33.ScalarMultiply(lhv, scalar);
            Matrix33 m2 = Matrix33.Add(i, rhv);
            Float3 A = Matrix33.Multiply(m2, normalized);
            Float3 b = Matrix33.Multiply(m2, localSpaceProjection.A);
            Float3 C = Matrix33.Multiply(m2, localSpaceProjection.C);
            Float3 d = Matrix33.Multiply(m2, localSpaceProjection.D);
            // Rows are swapped on output: the rotated B becomes the new A and the rotated A
            // becomes the new B.
            result.A = b;
            result.B = A;
            result.C = C;
            result.D = d;
            return true;
        }

        /// <summary>
        /// Same rotation as GetZNormalMatrix but aligning the projection's C axis with +Y; rotated
        /// C becomes the result's B and rotated B becomes its C.
        /// </summary>
        public bool GetCylindricalAxisNormalMatrix(IDecalDataModel editingDataModel, IProgressState progressState, bool preserveTangentSpace, out Matrix34 result)
        {
            result = Matrix34.Identity;
            if (drawingManager == null)
                return false;
            // Logs when this takes longer than the 50 threshold given to FunctionTimer.
            using (new FunctionTimer("DecalHelpers: GetCylindricalAxisNormalMatrix", 50f))
            {
                IPartInstanceDataModel part = editingDataModel.Part;
                if (part == null)
                    return false;
                Matrix34 localSpaceProjection = editingDataModel.LocalSpaceProjection;

                Float3 normalized = localSpaceProjection.C.Normalize();

                Float3 vAxis = Float3.Cross(normalized, Float3.YAxis);
                // As in the Z variant, C pointing exactly along -Y would make the scale below
                // divide by zero; forcing cos to 1 keeps the result finite.
                float num = Float3.Dot(normalized, Float3.YAxis);
                if (MathHelpers.FloatingEqual(num, -1f)) num = 1f;

                Matrix33 vX = new Matrix33(0.0f, -vAxis.z, vAxis.y, vAxis.z, 0.0f, -vAxis.x,
                    -vAxis.y, vAxis.x, 0.0f);
                Matrix33 i = new Matrix33(1f, -vAxis.z, vAxis.y, vAxis.z, 1f, -vAxis.x,
                    -vAxis.y, vAxis.x, 1f);
                Matrix33 lhv = Matrix33.Multiply(vX, vX);
                float scalar = 1f / (1f + num);
                Matrix33 rhv = Matrix33.ScalarMultiply(lhv, scalar);
                Matrix33 m2 = Matrix33.Add(i, rhv);

                Float3 A = Matrix33.Multiply(m2, normalized);
                Float3 b = Matrix33.Multiply(m2, localSpaceProjection.A);
                Float3 C = Matrix33.Multiply(m2, localSpaceProjection.B);
                Float3 d = Matrix33.Multiply(m2, localSpaceProjection.D);
                result.A = b;
                result.B = A;
                result.C = C;
                result.D = d;

                ICameraDataModel camera = animationCurrents.CurrentCamera;
                Float3 vec = Float3.Origin;
                // The tangent-space values computed here are not written to result; the method
                // returns true whatever this branch does.
                if (preserveTangentSpace && editingDataModel.Part != null && !float.IsNaN(localSpaceProjection.CalculateDeterminant()))
                {
                    Matrix34 worldTransform = editingDataModel.Part.GetMeshWorldMatrix();
                    Matrix34 worldNormalXform = Matrix34.Transpose(worldTransform.Invert());
                    Matrix34 worldRotXform = worldTransform.Adjoint3x3();
                    Float3 worldTang = worldTransform.Transform3x3(editingDataModel.GetProjectionTangent());
                    Float3 worldBinormal = Float3.Cross(worldTang, normalized);
                    // Crossing twice with the normal yields a binormal perpendicular to the normal
                    // and lying in the tangent's plane.
                    worldBinormal = Float3.Cross(worldBinormal.Normalize(), normalized);

                    vec = -worldBinormal.Normalize();
                    vec *= worldTang.Magnitude();
                }
                return true;
            }
        }

        /// <summary>
        /// True only for the six listed GDI+ formats that carry alpha; indexed formats with
        /// transparent palette entries count as no alpha. Image.FromFile throws on a missing or
        /// unreadable file.
        /// </summary>
        public bool DecalImageSupportsAlpha(string filename)
        {
            using (Image image = Image.FromFile(filename))
            {
                return image.PixelFormat == PixelFormat.Alpha || image.PixelFormat == PixelFormat.Format16bppArgb1555 || image.PixelFormat == PixelFormat.Format32bppArgb || image.PixelFormat == PixelFormat.Format32bppPArgb || image.PixelFormat == PixelFormat.Format64bppArgb || image.PixelFormat == PixelFormat.Format64bppPArgb;
            }
        }

        /// <summary>
        /// Computes the shift that keeps the texture centred when its tile changes from currentTile
        /// to value; a zero tile resets the shift to 0.
        /// </summary>
        public void SetTileAboutCenter(TextureOperations newOps, float value, float currentTile, float currentShift, out float newShift)
        {
            if (MathHelpers.FloatingEqual(value, 0.0f))
            {
                newShift = 0.0f;
            }
            else
            {
                float num1;
                float num2;
                Float2 xy;
                if (newOps.UvTransform == TextureOperations.UvTransformType.MidrotateOffsetScale)
                {
                    // Object mode works in half-tile units, e.g. value 2 and currentTile 1 give
                    // num1 0.25 and num2 0.5.
                    num1 = 1f / value * 0.5f;
                    num2 = 1f / currentTile * 0.5f;
                    xy = newOps.RotationSinCos;
                    // The sign of the correction follows the rotation cosine: unrotated subtracts
                    // (num2 - num1), otherwise the opposite direction.
                    newShift = MathHelpers.FloatingEqual(xy.Y, 1f) ? currentShift - (num2 - num1) : currentShift - num1 + num2;
                }
                else
                {
                    // Camera-space mode offsets around the tile centre, e.g. currentTile 3 gives
                    // num3 1.
                    float num3 = (float) ((double) currentTile / 2.0 - 0.5);
                    float num4 = currentShift + num3;
                    // A zero num4 (currentShift equal to -num3) divides by zero here.
                    float num5 = currentTile / num4;
                    float num6 = 1f / num5;
                    float num7 = currentTile - value;
                    float num8 = num7 * 0.5f;
                    float shift = currentShift + num8;
                    float num9 = num8 * Math.Abs(num6 * 2f);
                    if (num5 > 0.0)
                        num9 *= -1f;
                    newShift = shift + num9;
                }
            }
        }

        /// <summary>
        /// Reverses the shift offset applied for display; camera space adds (tile/2 - 0.5), other
        /// modes subtract half the reciprocal tile plus (1 - 1/tile). For tile 2 that is shift -
        /// 0.25 - 0.5.
        /// </summary>
        public float GetShiftTAsValue(TextureOperations newOps, float currentTile, float currentShift)
        {
            if (newOps.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
            {
                float num1 = (float) ((double) currentTile / 2.0 - 0.5);
                return currentShift + num1;
            }
            float num2 = (float) ((double) (1f / currentTile) * 0.5);
            float num3 = 1f / currentTile;
            float num4 = 1f - num3;
            return currentShift - num2 - num4;
        }

        public float SetShiftFromSphericalLatitudeAngle(TextureOperations texOps, float value)
        {
            // The sign of the full sweep flips with the rotation cosine so the angle direction
            // matches the mirrored texture.
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 360f : -360f;
            float tile = texOps.TileS;
            float preScale = texOps.PreScaleS;
            return this.SetSphericalOffsetLatLong(texOps, value, fullAngle, tile, preScale);
        }

        public float SetShiftFromSphericalLongitudeAngle(TextureOperations texOps, float value)
        {
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 180f : -180f;
            float tile = texOps.TileT;
            float preScale = texOps.PreScaleT;
            return this.SetSphericalOffsetLatLong(texOps, value, fullAngle, tile, preScale);
        }

        /// <summary>
        /// Converts a latitude or longitude angle in degrees into a shift value;
        /// GetSphericalOffsetLatLong is its inverse and the two branches must stay in step.
        /// </summary>
        public float SetSphericalOffsetLatLong(TextureOperations texOps, float value, float fullAngle, float tile, float preScale)
        {
            float num1 = 1f / (tile * preScale);
            float num2 = num1 / 2f;
            if (texOps.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
            {
                float num3 = num1 * tile;
                float num4 = num3 / 2f;
                float num5 = MathHelpers.DegreesToRadians(value) * -1f;
                // Normalises the angle to the fraction of a full sweep, e.g. 90 degrees against
                // 360 gives -0.25 after the sign flip.
                float num6 = (float) ((double) num5 / ((double) Math.Abs(fullAngle) / 180.0 * 3.141592653589793));
                float num7 = num6 * tile;
                return (num7 + num4) * preScale;
            }
            // Divides by the rotation cosine, so a cosine of 0 gives infinity.
            return (value / fullAngle + num2) / texOps.RotationSinCos.Y * preScale;
        }

        public float GetSphericalOffsetLatitude(TextureOperations texOps)
        {
            float tile = texOps.TileS;
            float shift = texOps.ShiftS;
            float preScale = texOps.PreScaleS;
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 360f : -360f;
            return this.GetSphericalOffsetLatLong(texOps, fullAngle, tile, shift, preScale);
        }

        public float GetSphericalOffsetLongitude(TextureOperations texOps)
        {
            float tile = texOps.TileT;
            float shift = texOps.ShiftT;
            float preScale = texOps.PreScaleT;
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 180f : -180f;
            return this.GetSphericalOffsetLatLong(texOps, fullAngle, tile, shift, preScale);
        }

        /// <summary>
        /// Inverse of SetSphericalOffsetLatLong: strips pre-scale and half-tile centring, then
        /// scales by the sweep back to degrees.
        /// </summary>
        public float GetSphericalOffsetLatLong(TextureOperations texOps, float fullAngle, float tile, float shift, float preScale)
        {
            float num1 = 1f / (tile * preScale);
            float num2 = num1 / 2f;
            float num3 = shift / preScale;
            if (texOps.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
            {
                float num4 = num1 * tile;
                float num5 = num4 / 2f;
                float num6 = num3 - num5;
                float num7 = num6 / tile;
                float angle = (float) (Math.Abs(fullAngle) / 180f * 3.141592653589793 * num7);
                return MathHelpers.RadiansToDegrees(angle) * -1f;
            }
            return (texOps.RotationSinCos.Y * num3 - num2) * fullAngle;
        }

        /// <summary>
        /// Equals radius times angle in radians, e.g. radius 2 and angle π give 2π.
        /// </summary>
        public float GetArcLength(float radiusIn, float angleIn)
        {
            float num1 = 6.28318548f * radiusIn;
            float num2 = angleIn / 6.28318548f;
            return num2 * num1;
        }

        /// <summary>
        /// Returns radians; a zero radius gives infinity or NaN.
        /// </summary>
        public float GetAngleForDesiredArcLength(float radiusIn, float lengthIn)
        {
            float num = lengthIn / radiusIn;
            return num;
        }
    }
}
