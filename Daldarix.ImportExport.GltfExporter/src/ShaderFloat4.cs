/*
 * Holds a four-float vector that the texture and vertex shading code uses as an RGBA color, where
 * r, g, b and a read and write the same storage as x, y, z and w. The operators, Mix and Pow all
 * build a new instance and leave their operands unchanged. The public fields and the property
 * setters change the instance in place, and every holder of the same reference sees that change.
 */
using System;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ShaderFloat4	
    {
        public float x;
        public float y;
        public float z;
        public float w;

        /// <summary>
        /// Alpha is the same value as w, and the constructors that take no w set it to 1, so new
        /// colors start opaque.
        /// </summary>
        public float a
        {
            get { return this.w; }
            set { this.w = value; }
        }

        public float r
        {
            get { return this.x; }
            set { this.x = value; }
        }


        public float g
        {
            get { return this.y; }
            set { this.y = value; }
        }


        public float b
        {
            get { return this.z; }
            set { this.z = value; }
        }


        /// <summary>
        /// Each read builds a new Float3, so changing the returned value does not touch this
        /// instance; assign to rgb to write back.
        /// </summary>
        public Float3 rgb
        {
            get { return new Float3(this.x, this.y, this.z); }
            set
            {
                this.x = value.X;
                this.y = value.Y;
                this.z = value.Z;
            }
        }

        public float[] ToArray()
        {
            return new float[] {this.x, this.y, this.z, this.w};
        }

        public Float4 ToFloat4()
        {
            return new Float4(this.x, this.y, this.z, this.w);
        }

        public ShaderFloat4()
        {
            this.x = 0;
            this.y = 0;
            this.z = 0;
            this.w = 1;
        }

        public ShaderFloat4(float ix, float iy, float iz, float iw)
        {
            this.x = ix;
            this.y = iy;
            this.z = iz;
            this.w = iw;
        }

        public ShaderFloat4(float ix, float iy, float iz)
        {
            this.x = ix;
            this.y = iy;
            this.z = iz;
            this.w = 1;
        }

        public ShaderFloat4(Float4 i)
        {
            this.x = i.X;
            this.y = i.Y;
            this.z = i.Z;
            this.w = i.W;
        }

        public ShaderFloat4(Float3 xyz, float iw)
        {
            this.x = xyz.X;
            this.y = xyz.Y;
            this.z = xyz.Z;
            this.w = iw;
        }

        /// <summary>
        /// The weight w goes to the first argument: with a = 1 and b = 0 in a channel, Mix(a, b,
        /// 0.25) gives 0.25 + 0 = 0.25. So w = 1 returns a, w = 0 returns b, and alpha is blended
        /// as well.
        /// </summary>
        public static ShaderFloat4 Mix(ShaderFloat4 a, ShaderFloat4 b, float w)
        {
            return (a * w) + (b * (1 - w));
        }

        public static ShaderFloat4 operator +(ShaderFloat4 left, ShaderFloat4 right)
        {
            return new ShaderFloat4(left.x + right.x, left.y + right.y, left.z + right.z, left.w + right.w);
        }

        public static ShaderFloat4 operator +(float left, ShaderFloat4 right)
        {
            return new ShaderFloat4(left + right.x, left + right.y, left + right.z, left + right.w);
        }

        public static ShaderFloat4 operator -(ShaderFloat4 left, ShaderFloat4 right)
        {
            return new ShaderFloat4(left.x - right.x, left.y - right.y, left.z - right.z, left.w - right.w);
        }

        public static ShaderFloat4 operator -(float left, ShaderFloat4 right)
        {
            return new ShaderFloat4(left - right.x, left - right.y, left - right.z, left - right.w);
        }

        public static ShaderFloat4 operator *(ShaderFloat4 left, float scale)
        {
            return new ShaderFloat4(left.x * scale, left.y * scale, left.z * scale, left.w * scale);
        }

        /// <summary>
        /// Multiplies channel by channel, alpha included, which is how a sample gets tinted by a
        /// color scale.
        /// </summary>
        public static ShaderFloat4 operator *(ShaderFloat4 left, ShaderFloat4 right)
        {
            return new ShaderFloat4(left.x * right.x, left.y * right.y, left.z * right.z, left.w * right.w);
        }

        /// <summary>
        /// The weights sum to 1.0, so white gives 1 and alpha is ignored.
        /// </summary>
        public float Luminance()
        {
            return (this.r * 0.27f) + (this.g * 0.67f) + (this.b * 0.06f);
        }

        /// <summary>
        /// Raises only r, g and b and copies alpha over the w = 1 set by the default constructor.
        /// Math.Pow gives NaN for a negative channel with a non-integer exponent.
        /// </summary>
        public ShaderFloat4 Pow(float e)
        {
            return new ShaderFloat4()
            {
                r = (float)Math.Pow(this.r, e),
                g = (float)Math.Pow(this.g, e),
                b = (float)Math.Pow(this.b, e),
                a = this.a
            };
        }
    }
}
