/*
 * Extension-method form of the same conversions that ExchangeBasicTypesConverter makes, called on
 * the value itself, as in matrix.ToBaseMatrix44(). ToBase methods go from Exchange.Common.Types to
 * Base types, and ToExchange and ToFloat4 methods go back. Matrix and plane methods chain the
 * vector methods on each member. Colors map only to an Exchange Float4: Color3 and Color4 channels
 * are divided by 255, and three-channel colors get an alpha of 1.
 */
namespace Daldarix.Common.Import.Utility
{
    using Base.GeometryMath;

    using Base.Types;

    using Color3F = Base.Types.Color3F;
    using Color4F = Base.Types.Color4F;

    public static class ExtensionMethods
    {
        #region Exchange types to base types

        public static Float2 ToBaseFloat2(this Exchange.Common.Types.Float2 float2)
        {
            return new Float2(float2.X, float2.Y);
        }

        public static Float3 ToBaseFloat3(this Exchange.Common.Types.Float3 float3)
        {
            return new Float3(float3.X, float3.Y, float3.Z);
        }

        public static Float4 ToBaseFloat4(this Exchange.Common.Types.Float4 float4)
        {
            return new Float4(float4.X, float4.Y, float4.Z, float4.W);
        }

        public static Matrix34 ToBaseMatrix34(this Exchange.Common.Types.Matrix34 matrix)
        {
            // Each of the four Float3 members converts on its own through ToBaseFloat3, with the
            // values passed along unchanged.
            return new Matrix34(matrix.A.ToBaseFloat3(), matrix.B.ToBaseFloat3(), matrix.C.ToBaseFloat3(), matrix.D.ToBaseFloat3());
        }

        public static Matrix44 ToBaseMatrix44(this Exchange.Common.Types.Matrix44 matrix)
        {
            return new Matrix44(matrix.A.ToBaseFloat4(), matrix.B.ToBaseFloat4(), matrix.C.ToBaseFloat4(), matrix.D.ToBaseFloat4());
        }

        public static Plane ToBasePlane(this Exchange.Common.Types.Plane plane)
        {
            // Distance is copied as is; only the normal goes through ToBaseFloat3.
            return new Plane { Distance = plane.Distance, Normal = plane.Normal.ToBaseFloat3() };
        }

        #endregion

        #region Base types to exchange types

        public static Exchange.Common.Types.Float2 ToExchangeFloat2(this Float2 float2)
        {
            return new Exchange.Common.Types.Float2(float2.X, float2.Y);
        }

        public static Exchange.Common.Types.Float3 ToExchangeFloat3(this Float3 float3)
        {
            return new Exchange.Common.Types.Float3(float3.X, float3.Y, float3.Z);
        }

        public static Exchange.Common.Types.Float4 ToExchangeFloat4(this Float4 float4)
        {
            return new Exchange.Common.Types.Float4(float4.X, float4.Y, float4.Z, float4.W);
        }

        public static Exchange.Common.Types.Float4 ToExchangeFloat4(this Color3 color3)
        {
            // Dividing by 255 maps the channels into 0 to 1, so R=51, G=102, B=255 gives (0.2,
            // 0.4, 1, 1).
            return new Exchange.Common.Types.Float4(color3.R / 255f, color3.G / 255f, color3.B / 255f, 1f);
        }

        /// <summary>
        /// ToFloat4 also returns the Exchange Float4; float channels are not scaled, and alpha is
        /// fixed at 1.
        /// </summary>
        public static Exchange.Common.Types.Float4 ToFloat4(this Color3F color3F)
        {
            return new Exchange.Common.Types.Float4(color3F.R, color3F.G, color3F.B, 1f);
        }

        public static Exchange.Common.Types.Float4 ToFloat4(this Color4 color4)
        {
            // Alpha is scaled like the other channels, so A=255 gives 1 and A=0 gives 0.
            return new Exchange.Common.Types.Float4(color4.R / 255f, color4.G / 255f, color4.B / 255f, color4.A / 255f);
        }

        public static Exchange.Common.Types.Float4 ToExchangeFloat4(this Color4F color4F)
        {
            return new Exchange.Common.Types.Float4(color4F.R, color4F.G, color4F.B, color4F.A);
        }

        public static Exchange.Common.Types.Matrix34 ToExchangeMatrix34(this Matrix34 matrix)
        {
            // Each member goes through ToExchangeFloat3 and is assigned with an object
            // initializer.
            return new Exchange.Common.Types.Matrix34
                       {
                           A = matrix.A.ToExchangeFloat3(),
                           B = matrix.B.ToExchangeFloat3(),
                           C = matrix.C.ToExchangeFloat3(),
                           D = matrix.D.ToExchangeFloat3()
                       };
        }

        public static Exchange.Common.Types.Matrix44 ToExchangeMatrix44(this Matrix44 matrix)
        {
            // Same as Matrix34, but each of the four Float4 members goes through ToExchangeFloat4.
            return new Exchange.Common.Types.Matrix44
                       {
                           A = matrix.A.ToExchangeFloat4(),
                           B = matrix.B.ToExchangeFloat4(),
                           C = matrix.C.ToExchangeFloat4(),
                           D = matrix.D.ToExchangeFloat4()
                       };
        }

        public static Exchange.Common.Types.Plane ToExchangePlane(this Plane plane)
        {
            // Distance is copied as is, and the normal goes through ToExchangeFloat3.
            return new Exchange.Common.Types.Plane { Distance = plane.Distance, Normal = plane.Normal.ToExchangeFloat3() };
        }

        #endregion
    }
}
