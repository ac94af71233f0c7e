/*
 * Decal support maths for projection matrices, texture tile and shift adjustments and
 * spherical-angle offsets, plus an alpha check on image files. The two normal-matrix methods
 * normalize one axis of the decal's LocalSpaceProjection and build a 3x3 matrix from its cross
 * product with a world axis. They apply that matrix to all four columns and place the results in a
 * fixed column order. The tile, shift and spherical methods work on plain texture values and pick
 * a formula by UvTransform type. The spherical setters and getters are exact inverses when no
 * divisor is zero. Of the injected services, only the matrix and aspect-ratio code reads any.
 */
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
        /// Falls back to 1 (square) when the decal has no texture or the accessor's asset is not an
        /// ITextureWrapper, so callers always get a usable ratio.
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
        /// Aligns the decal projection with the world Z axis: m2 is built from the normalized B
        /// axis and Z, then applied to every column. It returns false with an identity result when
        /// there is no drawing manager or the decal has no part; the part is only checked, not used
        /// in the maths.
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
            // B is normalized so that cosine is a true cosine and the 1/(1+cosine) scale fits the
            // unit-vector formula.
            Float3 normalized = localSpaceProjection.B.Normalize();
            Float3 vAxis = Float3.Cross(normalized, Float3.ZAxis);
            float cosine = Float3.Dot(normalized, Float3.ZAxis);
            // With B along -Z the cross product vAxis is zero, so vX and lhv vanish and m2 is the
            // identity, leaving the projection unrotated apart from B being normalized.
            if (MathHelpers.FloatingEqual(cosine, -1f)) cosine = 1f;
            // vX is the cross-product (skew) matrix of vAxis, and i is identity plus that same
            // skew matrix, so m2 = I + [v]x + [v]x^2/(1+cos), the standard form of the rotation
            // between two unit vectors.
            Matrix33 vX = new Matrix33(0.0f, -vAxis.z, vAxis.y, vAxis.z, 0.0f, -vAxis.x, -vAxis.y, vAxis.x, 0.0f);
            Matrix33 i = new Matrix33(1f, -vAxis.z, vAxis.y, vAxis.z, 1f, -vAxis.x, -vAxis.y, vAxis.x, 1f);
            Matrix33 lhv = Matrix33.Multiply(vX, vX);
            // For example, B = (1,0,0) gives vAxis (0,-1,0), cosine 0 and scalar 1, while B =
            // (0,0,1) gives a zero vAxis and an identity m2.
            float scalar = 1f / (1f + cosine);
            Matrix33 rhv = Matrix33.ScalarMultiply(lhv, scalar);
            Matrix33 m2 = Matrix33.Add(i, rhv);
            Float3 A = Matrix33.Multiply(m2, normalized);
            Float3 b = Matrix33.Multiply(m2, localSpaceProjection.A);
            Float3 C = Matrix33.Multiply(m2, localSpaceProjection.C);
            // D is multiplied by m2 as well, so the translation column turns with the axes instead
            // of staying put.
            Float3 d = Matrix33.Multiply(m2, localSpaceProjection.D);
            result.A = b;
            result.B = A;
            result.C = C;
            result.D = d;
            return true;
        }

        /// <summary>
        /// Same alignment as the Z variant, but for the normalized C axis and the world Y axis, run
        /// under a FunctionTimer label, with the same false and identity returns.
        /// </summary>
        public bool GetCylindricalAxisNormalMatrix(IDecalDataModel editingDataModel, IProgressState progressState, bool preserveTangentSpace, out Matrix34 result)
        {
            result = Matrix34.Identity;
            if (drawingManager == null)
                return false;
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
                float cosine = Float3.Dot(normalized, Float3.YAxis);
                if (MathHelpers.FloatingEqual(cosine, -1f)) cosine = 1f;

                Matrix33 vX = new Matrix33(0.0f, -vAxis.z, vAxis.y, vAxis.z, 0.0f, -vAxis.x,
                    -vAxis.y, vAxis.x, 0.0f);
                Matrix33 i = new Matrix33(1f, -vAxis.z, vAxis.y, vAxis.z, 1f, -vAxis.x,
                    -vAxis.y, vAxis.x, 1f);
                Matrix33 lhv = Matrix33.Multiply(vX, vX);
                float scalar = 1f / (1f + cosine);
                Matrix33 rhv = Matrix33.ScalarMultiply(lhv, scalar);
                Matrix33 m2 = Matrix33.Add(i, rhv);

                // Unlike the Z variant, the rotated normalized C goes into result.B and the
                // rotated original B into result.C, so the aligned axis always lands in the B
                // column.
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
                if (preserveTangentSpace && editingDataModel.Part != null && !float.IsNaN(localSpaceProjection.CalculateDeterminant()))
                {
                    Matrix34 worldTransform = editingDataModel.Part.GetMeshWorldMatrix();
                    Matrix34 worldNormalXform = Matrix34.Transpose(worldTransform.Invert());
                    Matrix34 worldRotXform = worldTransform.Adjoint3x3();
                    Float3 worldTang = worldTransform.Transform3x3(editingDataModel.GetProjectionTangent());
                    Float3 worldBinormal = Float3.Cross(worldTang, normalized);
                    worldBinormal = Float3.Cross(worldBinormal.Normalize(), normalized);

                    vec = -worldBinormal.Normalize();
                    vec *= worldTang.Magnitude();
                }
                return true;
            }
        }

        /// <summary>
        /// Returns true only for the six listed alpha-carrying pixel formats; any other format,
        /// indexed ones included, gives false. The using block disposes the image so the file is
        /// released, and Image.FromFile throws for a missing or unreadable file without being
        /// caught here.
        /// </summary>
        public bool DecalImageSupportsAlpha(string filename)
        {
            using (Image image = Image.FromFile(filename))
            {
                return image.PixelFormat == PixelFormat.Alpha || image.PixelFormat == PixelFormat.Format16bppArgb1555 || image.PixelFormat == PixelFormat.Format32bppArgb || image.PixelFormat == PixelFormat.Format32bppPArgb || image.PixelFormat == PixelFormat.Format64bppArgb || image.PixelFormat == PixelFormat.Format64bppPArgb;
            }
        }

        /// <summary>
        /// Computes the shift that keeps the texture centered when the tile goes from currentTile
        /// to value. A value of 0 resets the shift to 0 instead of dividing by it, and every
        /// UvTransform other than MidrotateOffsetScale takes the second branch.
        /// </summary>
        public void SetTileAboutCenter(TextureOperations newOps, float value, float currentTile, float currentShift, out float newShift)
        {
            if (MathHelpers.FloatingEqual(value, 0.0f))
            {
                newShift = 0.0f;
            }
            else
            {
                float newHalfInverseTile;
                float currentHalfInverseTile;
                Float2 xy;
                if (newOps.UvTransform == TextureOperations.UvTransformType.MidrotateOffsetScale)
                {
                    // Object mode works in half-tile units, e.g. value 2 and currentTile 1 give
                    // newHalfInverseTile 0.25 and currentHalfInverseTile 0.5.
                    newHalfInverseTile = 1f / value * 0.5f;
                    currentHalfInverseTile = 1f / currentTile * 0.5f;
                    // xy.Y is the rotation cosine; e.g. value 2, currentTile 1, currentShift 0
                    // gives -0.25 when it is 1 and 0.25 for any other cosine.
                    xy = newOps.RotationSinCos;
                    // The sign of the correction follows the rotation cosine: unrotated subtracts
                    // (currentHalfInverseTile - newHalfInverseTile), otherwise the opposite direction.
                    newShift = MathHelpers.FloatingEqual(xy.Y, 1f) ? currentShift - (currentHalfInverseTile - newHalfInverseTile) : currentShift - newHalfInverseTile + currentHalfInverseTile;
                }
                else
                {
                    // Camera-space mode offsets around the tile centre, e.g. currentTile 3 gives
                    // centerOffset 1.
                    float centerOffset = (float) (currentTile / 2.0 - 0.5);
                    float centeredShift = currentShift + centerOffset;
                    // A zero centeredShift (currentShift equal to -centerOffset) divides by zero here.
                    float tileToShiftRatio = currentTile / centeredShift;
                    float shiftToTileRatio = 1f / tileToShiftRatio;
                    // Trace: currentTile 3, currentShift 0, value 1 gives centeredShift 1,
                    // tileToShiftRatio 3, halfTileChange 1, shift 1 and correction about 0.667,
                    // which is negated, so newShift is about 0.333.
                    float tileChange = currentTile - value;
                    float halfTileChange = tileChange * 0.5f;
                    float shift = currentShift + halfTileChange;
                    float correction = halfTileChange * Math.Abs(shiftToTileRatio * 2f);
                    // The ratio is positive when currentTile and centeredShift share a sign; then
                    // the correction is subtracted, otherwise added.
                    if (tileToShiftRatio > 0.0)
                        correction *= -1f;
                    newShift = shift + correction;
                }
            }
        }

        /// <summary>
        /// Unlike SetTileAboutCenter, the branch here keys on ScaleRotateOffset. For example, tile
        /// 3 with shift 0 gives 1 there, while for other types tile 2 with shift 0 gives 0 - 0.25 -
        /// 0.5 = -0.75. A zero tile makes the second formula divide by zero.
        /// </summary>
        public float GetShiftTAsValue(TextureOperations newOps, float currentTile, float currentShift)
        {
            if (newOps.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
            {
                float centerOffset = (float) (currentTile / 2.0 - 0.5);
                return currentShift + centerOffset;
            }
            float halfInverseTile = (float) ((1f / currentTile) * 0.5);
            float inverseTile = 1f / currentTile;
            float inverseTileRemainder = 1f - inverseTile;
            return currentShift - halfInverseTile - inverseTileRemainder;
        }

        /// <summary>
        /// Latitude uses the S tile and pre-scale with a full angle of 360, positive only when the
        /// rotation cosine is -1; the getter picks the same sign so a round trip holds.
        /// </summary>
        public float SetShiftFromSphericalLatitudeAngle(TextureOperations texOps, float value)
        {
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 360f : -360f;
            float tile = texOps.TileS;
            float preScale = texOps.PreScaleS;
            return this.SetSphericalOffsetLatLong(texOps, value, fullAngle, tile, preScale);
        }

        /// <summary>
        /// Longitude mirrors the latitude setter with the T values and a full angle of 180.
        /// </summary>
        public float SetShiftFromSphericalLongitudeAngle(TextureOperations texOps, float value)
        {
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 180f : -180f;
            float tile = texOps.TileT;
            float preScale = texOps.PreScaleT;
            return this.SetSphericalOffsetLatLong(texOps, value, fullAngle, tile, preScale);
        }

        /// <summary>
        /// In the ScaleRotateOffset branch the result works out to 0.5 - value / |fullAngle| * tile
        /// * preScale, so the sign of fullAngle is ignored. For example, value 90, fullAngle 360,
        /// tile 1 and preScale 1 give 0.25.
        /// </summary>
        public float SetSphericalOffsetLatLong(TextureOperations texOps, float value, float fullAngle, float tile, float preScale)
        {
            float inverseScaledTile = 1f / (tile * preScale);
            float halfInverseScaledTile = inverseScaledTile / 2f;
            if (texOps.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
            {
                float inversePreScale = inverseScaledTile * tile;
                float halfInversePreScale = inversePreScale / 2f;
                float negatedRadians = MathHelpers.DegreesToRadians(value) * -1f;
                float sweepFraction = (float) (negatedRadians / (Math.Abs(fullAngle) / 180.0 * Math.PI));
                float tiledSweepFraction = sweepFraction * tile;
                return (tiledSweepFraction + halfInversePreScale) * preScale;
            }
            // Other types divide by the rotation cosine, so the signs of fullAngle and cosine both
            // matter. For example, value 90, fullAngle -360, tile 1, preScale 1 and cosine 1 give
            // -0.25 + 0.5 = 0.25. A zero tile, preScale or cosine divides by zero.
            return (value / fullAngle + halfInverseScaledTile) / texOps.RotationSinCos.Y * preScale;
        }

        /// <summary>
        /// Reads S values with the same fullAngle rule as the latitude setter.
        /// </summary>
        public float GetSphericalOffsetLatitude(TextureOperations texOps)
        {
            float tile = texOps.TileS;
            float shift = texOps.ShiftS;
            float preScale = texOps.PreScaleS;
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 360f : -360f;
            return this.GetSphericalOffsetLatLong(texOps, fullAngle, tile, shift, preScale);
        }

        /// <summary>
        /// Reads T values with the same fullAngle rule as the longitude setter.
        /// </summary>
        public float GetSphericalOffsetLongitude(TextureOperations texOps)
        {
            float tile = texOps.TileT;
            float shift = texOps.ShiftT;
            float preScale = texOps.PreScaleT;
            float fullAngle = MathHelpers.FloatingEqual(texOps.RotationSinCos.Y, -1f) ? 180f : -180f;
            return this.GetSphericalOffsetLatLong(texOps, fullAngle, tile, shift, preScale);
        }

        /// <summary>
        /// Undoes SetSphericalOffsetLatLong branch by branch; a shift of 0.25 with tile 1 and
        /// preScale 1 returns 90 for both setter examples.
        /// </summary>
        public float GetSphericalOffsetLatLong(TextureOperations texOps, float fullAngle, float tile, float shift, float preScale)
        {
            float inverseScaledTile = 1f / (tile * preScale);
            float halfInverseScaledTile = inverseScaledTile / 2f;
            float unscaledShift = shift / preScale;
            if (texOps.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
            {
                float inversePreScale = inverseScaledTile * tile;
                float halfInversePreScale = inversePreScale / 2f;
                // Subtracting half of 1/preScale removes the +0.5 that the setter adds after
                // scaling.
                float centeredShift = unscaledShift - halfInversePreScale;
                float sweepFraction = centeredShift / tile;
                float angle = (float) (Math.Abs(fullAngle) / 180f * Math.PI * sweepFraction);
                return MathHelpers.RadiansToDegrees(angle) * -1f;
            }
            // For example, cosine 1, unscaledShift 0.25 and halfInverseScaledTile 0.5 give (0.25 -
            // 0.5) * -360 = 90.
            return (texOps.RotationSinCos.Y * unscaledShift - halfInverseScaledTile) * fullAngle;
        }

        /// <summary>
        /// The 2π factors cancel, so this is radiusIn * angleIn with the angle in radians; radius 2
        /// and angle π give 2π.
        /// </summary>
        public float GetArcLength(float radiusIn, float angleIn)
        {
            float circumference = BasicMath.PiTimesTwoF * radiusIn;
            float turnFraction = angleIn / BasicMath.PiTimesTwoF;
            return turnFraction * circumference;
        }

        /// <summary>
        /// Inverse of GetArcLength, returning radians; under float division a zero radius gives
        /// infinity or NaN.
        /// </summary>
        public float GetAngleForDesiredArcLength(float radiusIn, float lengthIn)
        {
            return lengthIn / radiusIn;
        }
    }
}
