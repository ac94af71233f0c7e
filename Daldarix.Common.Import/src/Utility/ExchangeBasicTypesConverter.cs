/*
 * Converts vectors, matrices and planes between Exchange.Common.Types and the Base types in both
 * directions through overloads of one static Convert method, picked by the argument's compile-time
 * type. Matrix and plane overloads call the vector overloads on each member, so a change to a
 * vector overload reaches them too. Colors convert only one way, to an Exchange Float4.
 * BuildFileSupportInfo copies a dictionary that maps file type descriptions to file pattern lists
 * into a FileSupportInfo.
 */
namespace Daldarix.Common.Import.Utility
{
    using System;
    using System.Collections.Generic;

    using Base.GeometryMath;
    using Base.Types;

    using Color3F = Base.Types.Color3F;
    using Color4F = Base.Types.Color4F;

    [System.Reflection.Obfuscation(Exclude=true)]
    public class ExchangeBasicTypesConverter
    {
        #region Exchange - Base conversion

        public static Float2 Convert(Exchange.Common.Types.Float2 importerFloat2)
        {
            return new Float2(importerFloat2.X, importerFloat2.Y);
        }

        public static Float3 Convert(Exchange.Common.Types.Float3 importerFloat3)
        {
            return new Float3(importerFloat3.X, importerFloat3.Y, importerFloat3.Z);
        }

        public static Float4 Convert(Exchange.Common.Types.Float4 importerFloat4)
        {
            return new Float4(importerFloat4.X, importerFloat4.Y, importerFloat4.Z, importerFloat4.W);
        }

        public static Matrix34 Convert(Exchange.Common.Types.Matrix34 importerMatrix)
        {
            // Matrix34 holds four Float3 members, A to D, and each goes through the Float3
            // overload.
            return new Matrix34(Convert(importerMatrix.A), Convert(importerMatrix.B), Convert(importerMatrix.C), Convert(importerMatrix.D));
        }

        public static Matrix44 Convert(Exchange.Common.Types.Matrix44 importerMatrix)
        {
            // Same pattern as Matrix34, but with four Float4 members.
            return new Matrix44(Convert(importerMatrix.A), Convert(importerMatrix.B), Convert(importerMatrix.C), Convert(importerMatrix.D));
        }

        public static Plane Convert(Exchange.Common.Types.Plane importerPlane)
        {
            // Distance is copied as is; only the normal needs a vector conversion.
            return new Plane { Distance = importerPlane.Distance, Normal = Convert(importerPlane.Normal) };
        }

        #endregion

        #region Base - Exchange conversion

        public static Exchange.Common.Types.Float2 Convert(Float2 runtimeFloat2)
        {
            return new Exchange.Common.Types.Float2(runtimeFloat2.X, runtimeFloat2.Y);
        }

        public static Exchange.Common.Types.Float3 Convert(Float3 runtimeFloat3)
        {
            return new Exchange.Common.Types.Float3(runtimeFloat3.X, runtimeFloat3.Y, runtimeFloat3.Z);
        }

        public static Exchange.Common.Types.Float4 Convert(Float4 runtimeFloat4)
        {
            return new Exchange.Common.Types.Float4(runtimeFloat4.X, runtimeFloat4.Y, runtimeFloat4.Z, runtimeFloat4.W);
        }

        /// <summary>
        /// Each channel is divided by 255 and alpha is set to 1, so R=255, G=128, B=0 gives (1,
        /// about 0.502, 0, 1).
        /// </summary>
        public static Exchange.Common.Types.Float4 Convert(Color3 color3)
        {
            return new Exchange.Common.Types.Float4(color3.R / 255f, color3.G / 255f, color3.B / 255f, 1f);
        }

        public static Exchange.Common.Types.Float4 Convert(Color3F color3F)
        {
            // Float channels pass through unscaled; only the alpha of 1 is added.
            return new Exchange.Common.Types.Float4(color3F.R, color3F.G, color3F.B, 1f);
        }

        public static Exchange.Common.Types.Float4 Convert(Color4 color4)
        {
            // Alpha is scaled like the color channels, so A=0 gives 0 and A=255 gives 1.
            return new Exchange.Common.Types.Float4(color4.R / 255f, color4.G / 255f, color4.B / 255f, color4.A / 255f);
        }

        public static Exchange.Common.Types.Float4 Convert(Color4F color4F)
        {
            return new Exchange.Common.Types.Float4(color4F.R, color4F.G, color4F.B, color4F.A);
        }

        public static Exchange.Common.Types.Matrix34 Convert(Matrix34 runtimeMatrix)
        {
            // Fills the members with an object initializer rather than a constructor, converting
            // each one through the Float3 overload.
            return new Exchange.Common.Types.Matrix34
                       {
                           A = Convert(runtimeMatrix.A),
                           B = Convert(runtimeMatrix.B),
                           C = Convert(runtimeMatrix.C),
                           D = Convert(runtimeMatrix.D)
                       };
        }

        public static Exchange.Common.Types.Matrix44 Convert(Matrix44 runtimeMatrix)
        {
            return new Exchange.Common.Types.Matrix44
                       {
                           A = Convert(runtimeMatrix.A),
                           B = Convert(runtimeMatrix.B),
                           C = Convert(runtimeMatrix.C),
                           D = Convert(runtimeMatrix.D)
                       };
        }

        /// <summary>
        /// Distance is copied as is, and the normal goes back through the Float3 overload.
        /// </summary>
        public static Exchange.Common.Types.Plane Convert(Plane runtimePlane)
        {
            return new Exchange.Common.Types.Plane
                       {
                           Distance = runtimePlane.Distance,
                           Normal = Convert(runtimePlane.Normal)
                       };
        }

        #endregion

        #region Base - Import conversion

        /// <summary>
        /// Enumerates each description's pattern sequence into a new List, so the result holds the
        /// patterns as they were at this call. Lock is called only after every description has been
        /// added.
        /// </summary>
        public static FileSupportInfo BuildFileSupportInfo(System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>> fileTypeDescriptionToFilePatternListDictionary)
        {
            FileSupportInfo returnVal = new FileSupportInfo();
            foreach (var key in fileTypeDescriptionToFilePatternListDictionary.Keys)
            {
                returnVal.Add(key, new List<string>(fileTypeDescriptionToFilePatternListDictionary[key]));
            }
            returnVal.Lock();
            return returnVal;
        }

        #endregion
    }
}
