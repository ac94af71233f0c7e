/*
 * Turns decal settings read from a source model into scene DecalData. A caller fills a DecalProps
 * and picks one of the four UpdateDecalPropsFor methods by mapping mode; the
 * ConvertTextureMappingMode overloads give that mode. The chosen method rewrites the props'
 * mapping type, tiling, shift, flip, pre-scale, rotation and projection matrix in place.
 * CreateDecalDataFromDecalProps then copies the values the props hold at that moment. The sphere,
 * cylinder and projection methods read Rotation as degrees, and every update leaves it in radians
 * or zero, so a second update on the same props misreads it.
 */
using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.SolidWorksUtils
{
    /// <summary>
    /// Per-face placement read only by UpdateDecalPropsForUVMapping, with angles in degrees. TransX
    /// and TransY are turned by AngleUV, while TransU and TransV are added unturned. Angle enters
    /// only the final rotation. Mirrored negates TileT, adds the mirror offsets and adds 180
    /// degrees.
    /// </summary>
    public class DecalFaceProps
    {
        public float TransU { get; set; }
        public float TransV { get; set; }
        public bool Mirrored { get; set; }
        public float AngleUV { get; set; }
        public float Angle { get; set; }
        public float TransX { get; set; }
        public float TransY { get; set; }
    }

    public class DecalProps
    {
        public TextureData.ProceduralMappingType ProceduralMapping { get; set; }
        public TextureData.UvTransformType UvTransform { get; set; }
        /// <summary>
        /// In projection mapping, 1 / TileS and 1 / TileT scale the decal's extent along Udir and
        /// Vdir, so a tile of 2 halves it and a tile of zero makes that axis infinite.
        /// </summary>
        public float TileS { get; set; }
        public float TileT { get; set; }
        public float ShiftS { get; set; }
        public float ShiftT { get; set; }
        public float FaceWidth { get; set; }
        public float PreScaleS { get; set; }
        public float PreScaleT { get; set; }
        public bool FlipS { get; set; }
        public bool FlipT { get; set; }
        public float Rotation { get; set; }
        public string Name { get; set; }
        public Uri Texture { get; set; }
        public Uri AlphaTexture { get; set; }
        public bool Mirror { get; set; }
        /// <summary>
        /// In UV mapping the mirror offsets are used only for a mirrored face, while in projection
        /// mapping any nonzero offset mirrors the decal.
        /// </summary>
        public float MirrorOffsetX { get; set; }
        public float MirrorOffsetY { get; set; }
        public bool InvertAlphaMask { get; set; }
        public DecalData.DecalMaskType AlphaMaskType { get; set; }
        /// <summary>
        /// Center, Udir and Vdir are the origin and in-plane axes from which the projection, sphere
        /// and cylinder matrices are built; their lengths scale the result.
        /// </summary>
        public Float3 Center { get; set; }
        public Float3 Udir { get; set; }
        public Float3 Vdir { get; set; }
        public float ProjectionMappingHeight { get; set; }
        public Matrix34 LocalSpaceProjection { get; set; }
    }

    public static class DecalUtils
    {
        public const float METERS_PER_INCH = 0.0254f;

        private const double DEGREES_TO_RADIANS = 0.017453292519943295;

        /// <summary>
        /// Codes 0 to 3 give None, Ortho, Sphere and Cylinder; any other value, negatives included,
        /// falls back to None like 0.
        /// </summary>
        public static TextureData.ProceduralMappingType ConvertTextureMappingMode(int mode)
        {
            switch (mode)
            {
                case 0:
                    return TextureData.ProceduralMappingType.None;
                case 1:
                    return TextureData.ProceduralMappingType.Ortho;
                case 2:
                    return TextureData.ProceduralMappingType.Sphere;
                case 3:
                    return TextureData.ProceduralMappingType.Cylinder;
                default:
                    return TextureData.ProceduralMappingType.None;
            }
        }

        /// <summary>
        /// Uv gives None, the same type UpdateDecalPropsForUVMapping sets, and any enum value not
        /// listed also gives None.
        /// </summary>
        public static TextureData.ProceduralMappingType ConvertTextureMappingMode(TextureMappingMode mappingMode)
        {
            switch (mappingMode)
            {
                case TextureMappingMode.Uv:
                    return TextureData.ProceduralMappingType.None;
                case TextureMappingMode.Project:
                    return TextureData.ProceduralMappingType.Ortho;
                case TextureMappingMode.Sphere:
                    return TextureData.ProceduralMappingType.Sphere;
                case TextureMappingMode.Cylinder:
                    return TextureData.ProceduralMappingType.Cylinder;
                default:
                    return TextureData.ProceduralMappingType.None;
            }
        }

        /// <summary>
        /// The decal texture is wrapped even when Texture is null, while a null AlphaTexture leaves
        /// TransparencyTexture null. Center, Udir, Vdir, FaceWidth and the mirror offsets are not
        /// copied; they reach the result only through the fields derived from them.
        /// </summary>
        public static DecalData CreateDecalDataFromDecalProps(DecalProps decalProps)
        {
            // Decal Image
            TextureData decalTexture = new TextureData
            {
                Source = decalProps.Texture
            };

            // Transparency Texture (if it exists)
            TextureData transparencyTexture = null;
            if (decalProps.AlphaTexture != null)
            {
                transparencyTexture = new TextureData
                {
                    Source = decalProps.AlphaTexture
                };
            }

            var result = new DecalData
            {
                Name = decalProps.Name,
                DecalTexture = decalTexture,
                TransparencyTexture = transparencyTexture,
                InvertTransparencyTexture = decalProps.InvertAlphaMask,
                MaskType = decalProps.AlphaMaskType,
                ProceduralMapping = decalProps.ProceduralMapping,
                ShiftS = decalProps.ShiftS,
                ShiftT = decalProps.ShiftT,
                TileS = decalProps.TileS,
                TileT = decalProps.TileT,
                PreScaleS = decalProps.PreScaleS,
                PreScaleT = decalProps.PreScaleT,
                FlipS = decalProps.FlipS,
                FlipT = decalProps.FlipT,
                ProjectionMappingHeight = decalProps.ProjectionMappingHeight,
                Rotation = decalProps.Rotation,
                UvTransform = decalProps.UvTransform,
                LocalSpaceProjection = decalProps.LocalSpaceProjection
            };
            return result;
        }

        /// <summary>
        /// From decalProps only TileS, TileT, FaceWidth and the mirror offsets are read; the
        /// mapping type, shifts, pre-scale, flips, rotation and matrix are all replaced.
        /// </summary>
        public static void UpdateDecalPropsForUVMapping(DecalProps decalProps, DecalFaceProps decalFaceProps, float bboxDiagonal)
        {
            // Use 2d transform
            // SW uses Left handed texture coordinate system so tx, ty, angle need to be flipped

            // SW signs to viz signs (-Tx, Ty, +Angle) (iTransX, iTransY, -Angle)
            var transX = decalFaceProps.TransX;
            var transY = decalFaceProps.TransY;
            var transU = decalFaceProps.TransU;
            var transV = decalFaceProps.TransV;
            var mirror = decalFaceProps.Mirrored;
            var angle = decalFaceProps.Angle;
            var angleUv = decalFaceProps.AngleUV;
            var mirrorOffsetX = decalProps.MirrorOffsetX;
            var mirrorOffsetY = decalProps.MirrorOffsetY;
            var rotationAngleRadians = angleUv * (float)Math.PI / 180f;

            // Turns (TransX, TransY) by minus AngleUV: AngleUV 90, TransX 1 and TransY 0 give
            // shiftS about 0 and shiftT -1.
            float shiftS = transX * (float)Math.Cos(rotationAngleRadians) + transY * (float)Math.Sin(rotationAngleRadians);
            float shiftT = -transX * (float)Math.Sin(rotationAngleRadians) + transY * (float)Math.Cos(rotationAngleRadians);

            // Base defaults for all decals
            decalProps.ProceduralMapping = TextureData.ProceduralMappingType.None;
            decalProps.UvTransform = TextureData.UvTransformType._2DTransform;
            // TileS becomes non-negative, so FlipS below always ends false; TileT turns negative
            // only for a mirrored face.
            decalProps.TileS = Math.Abs(decalProps.TileS);
            decalProps.TileT = Math.Abs(decalProps.TileT) * (mirror ? -1f : 1f);
            decalProps.ShiftS = shiftS + transU + (mirror ? mirrorOffsetX : 0f);
            decalProps.ShiftT = shiftT + transV + (mirror ? mirrorOffsetY : 0f);
            // FaceWidth 10 with bboxDiagonal 0.254 gives 10 × (0.0254 / 0.254) = 1.0.
            decalProps.PreScaleS = decalProps.FaceWidth * (METERS_PER_INCH / bboxDiagonal);
            decalProps.PreScaleT = decalProps.FaceWidth * (METERS_PER_INCH / bboxDiagonal);
            decalProps.FlipT = true;
            decalProps.FlipS = decalProps.TileS < 0f;
            decalProps.LocalSpaceProjection = Matrix34.Identity;
            decalProps.ProjectionMappingHeight = 1f;
            // Angle 30 and AngleUV 15 on a mirrored face sum to 225 degrees, about 3.927 radians.
            decalProps.Rotation = (float)((angle + angleUv + (mirror ? 180.0 : 0.0)) * DEGREES_TO_RADIANS);
        }

        /// <summary>
        /// Bakes the placement into an orthographic matrix from TileS, TileT, Rotation in degrees,
        /// the mirror offsets, ShiftS, ShiftT and Center. Then it sets the 2D fields to neutral
        /// values, so all those reads must come before the resets at the end.
        /// </summary>
        public static void UpdateDecalPropsForProjectionMapping(DecalProps decalProps)
        {
            Matrix34 localSpaceProjection = Matrix34.Identity;

            // TileS 2 gives appliedWidth 0.5, so A becomes Udir × 0.25.
            float appliedWidth = (float)(1d / decalProps.TileS);
            float appliedHeight = (float)(1d / decalProps.TileT);

            localSpaceProjection.A = decalProps.Udir * 0.5f * appliedWidth;
            localSpaceProjection.C = -decalProps.Vdir * 0.5f * appliedHeight;
            // B is normal to C and A with the mean of their lengths: lengths 0.25 and 0.5 give
            // 0.375.
            localSpaceProjection.B =
                Float3.Cross(localSpaceProjection.C, localSpaceProjection.A).Normalized() *
                (localSpaceProjection.C.Magnitude() + localSpaceProjection.A.Magnitude()) * 0.5f;
            localSpaceProjection.D += decalProps.Udir * 0.5f * appliedWidth;
            localSpaceProjection.D += decalProps.Vdir * 0.5f * appliedHeight;
            // The rotation is about B by minus Rotation; the mirror and shift offsets added
            // afterwards use the unturned Udir and Vdir.
            localSpaceProjection *= Matrix34.BuildRotationMatrix((float)(-1d * decalProps.Rotation * DEGREES_TO_RADIANS), localSpaceProjection.B);

            // Negating A mirrors the decal. D then moves by minus Udir × MirrorOffsetX and plus
            // Vdir × MirrorOffsetY, the double negative giving the plus.
            if (decalProps.MirrorOffsetX != 0 || decalProps.MirrorOffsetY != 0)
            {
                localSpaceProjection.A *= -1;
                localSpaceProjection.D -= decalProps.Udir * decalProps.MirrorOffsetX;
                localSpaceProjection.D -= decalProps.Vdir * -decalProps.MirrorOffsetY;
            }

            // Center is added last, so every earlier offset is relative to it.
            localSpaceProjection.D -= decalProps.Udir * decalProps.ShiftS;
            localSpaceProjection.D -= decalProps.Vdir * decalProps.ShiftT;
            localSpaceProjection.D += decalProps.Center;

            decalProps.LocalSpaceProjection = localSpaceProjection;
            decalProps.ProceduralMapping = TextureData.ProceduralMappingType.Ortho;
            decalProps.UvTransform = TextureData.UvTransformType._3DTransform;
            // TileS and TileT are set to 1 before the flip tests, so FlipS and FlipT always end
            // false.
            decalProps.TileT = 1f;
            decalProps.TileS = 1f;
            decalProps.ShiftS = 0;
            decalProps.ShiftT = 0;
            decalProps.PreScaleS = 1f;
            decalProps.PreScaleT = 1f;
            decalProps.FlipS = decalProps.TileS < 0;
            decalProps.FlipT = decalProps.TileT < 0;
            decalProps.Rotation = 0;
        }

        public static void UpdateDecalPropsForSphericalMapping(DecalProps decalProps)
        {

            Matrix34 localSpaceProjection = Matrix34.Identity;

            localSpaceProjection.D = decalProps.Center;
            localSpaceProjection.C = decalProps.Udir;
            localSpaceProjection.B = decalProps.Vdir;
            localSpaceProjection.C = Float3.Scale(localSpaceProjection.C, -0.5f) * decalProps.FaceWidth;
            localSpaceProjection.B = Float3.Scale(localSpaceProjection.B, 0.5f) * decalProps.FaceWidth;
            // A is the negated unit normal of B × C, scaled to their mean length. Udir (1,0,0),
            // Vdir (0,1,0) and FaceWidth 2 give C (-1,0,0), B (0,1,0) and A (0,0,-1).
            localSpaceProjection.A = Float3.Scale(Float3.Normalize(Float3.Cross(localSpaceProjection.B, localSpaceProjection.C)), -1 * ((localSpaceProjection.B.Magnitude() + localSpaceProjection.C.Magnitude()) * 0.5f));

            decalProps.LocalSpaceProjection = localSpaceProjection;
        
            decalProps.ProceduralMapping = TextureData.ProceduralMappingType.Sphere;
            decalProps.UvTransform = TextureData.UvTransformType._2DTransform;
            decalProps.TileS = decalProps.TileS;
            decalProps.TileT = decalProps.TileT;
            decalProps.ShiftS = decalProps.ShiftS;
            decalProps.ShiftT = decalProps.ShiftT;
            decalProps.PreScaleS = decalProps.FaceWidth;
            decalProps.PreScaleT = decalProps.FaceWidth;
            // Tiles are not made absolute here, so a negative TileS sets FlipS and a negative
            // TileT clears FlipT, which is otherwise true.
            decalProps.FlipS = decalProps.TileS < 0;
            decalProps.FlipT = !(decalProps.TileT < 0);
            decalProps.Rotation = (float)(decalProps.Rotation * DEGREES_TO_RADIANS);
        }

        /// <summary>
        /// Unlike the spherical matrix, the axes are full length, C = -FaceWidth × Udir and B =
        /// FaceWidth × Vdir, and A points along +B × C: the same inputs give C (-2,0,0), B (0,2,0)
        /// and A (0,0,2).
        /// </summary>
        public static void UpdateDecalPropsForCylindricalMapping(DecalProps decalProps)
        {

            Matrix34 localSpaceProjection = Matrix34.Identity;

            localSpaceProjection.D = decalProps.Center;
            localSpaceProjection.C = decalProps.Udir;
            localSpaceProjection.B = decalProps.Vdir;

            localSpaceProjection.C *= -decalProps.FaceWidth;
            localSpaceProjection.B *= decalProps.FaceWidth;
            localSpaceProjection.A = Float3.Scale(Float3.Normalize(Float3.Cross(localSpaceProjection.B, localSpaceProjection.C)), (localSpaceProjection.B.Magnitude() + localSpaceProjection.C.Magnitude()) * 0.5f);

            decalProps.LocalSpaceProjection = localSpaceProjection;
            decalProps.ProceduralMapping = TextureData.ProceduralMappingType.Cylinder;
            decalProps.UvTransform = TextureData.UvTransformType._2DTransform;
            // Tiles are made non-negative, so FlipS always ends false and FlipT always true.
            decalProps.TileS = Math.Abs(decalProps.TileS);
            decalProps.TileT = Math.Abs(decalProps.TileT);
            decalProps.ShiftS = decalProps.ShiftS;
            // FaceWidth 2 adds 2 to ShiftT and gives PreScaleT -4.
            decalProps.ShiftT += decalProps.FaceWidth;
            decalProps.PreScaleS = decalProps.FaceWidth;
            decalProps.PreScaleT = decalProps.FaceWidth * -2f;
            decalProps.FlipS = decalProps.TileS < 0;
            decalProps.FlipT = !(decalProps.TileT < 0);
            decalProps.Rotation = (float)(decalProps.Rotation * DEGREES_TO_RADIANS);
            decalProps.ProjectionMappingHeight = 1.0f;
        }

        /// <summary>
        /// Code 1 gives EitherAbsenceOrPresenceAlphaMask and 3 gives
        /// SeparatePresenceMaskAndOpacity. Every other value, 0 and 2 included, gives
        /// PresenceAlphaMask.
        /// </summary>
        public static DecalData.DecalMaskType GetDecalMaskType(int maskType)
        {
            switch (maskType)
            {
                case 1:
                    return DecalData.DecalMaskType.EitherAbsenceOrPresenceAlphaMask;
                case 3:
                    return DecalData.DecalMaskType.SeparatePresenceMaskAndOpacity;
                default:
                    return DecalData.DecalMaskType.PresenceAlphaMask;
            }
        }
    }
}
