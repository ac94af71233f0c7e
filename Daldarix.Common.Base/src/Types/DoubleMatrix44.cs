/*
 * Holds a 4x4 matrix of doubles as four row vectors a to d, and applies it to vectors by treating
 * them as rows multiplied on the left (v times M). Transform works on 4D vectors, or on 3D points
 * with an implied w of 1. Dot composes two matrices, and Transpose swaps rows and columns. For
 * XML, the rows go through the properties A to D, while the public fields stay directly writable
 * for arithmetic.
 */
using Daldarix.Common.Base.TypeConverters;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
    [TypeConverter(typeof(MatrixConverter))]
    [Serializable]
    public struct DoubleMatrix44
    {
        /// <summary>
        /// XmlSerializer writes public fields as well as properties. Ignoring the fields keeps each
        /// row from being written twice alongside A to D.
        /// </summary>
        [XmlIgnore]
        public Double4 a;
        [XmlIgnore]
        public Double4 b;
        [XmlIgnore]
        public Double4 c;
        [XmlIgnore]
        public Double4 d;

        [XmlElement]
        public Double4 A { get { return a; } set { a = value; } }
        [XmlElement]
        public Double4 B { get { return b; } set { b = value; } }
        [XmlElement]
        public Double4 C { get { return c; } set { c = value; } }
        [XmlElement]
        public Double4 D { get { return d; } set { d = value; } }

        /// <summary>
        /// Builds a fresh value on every read. Because the matrix is a struct, callers get their
        /// own copy and can change it freely.
        /// </summary>
        public static DoubleMatrix44 Identity
        {
            get
            {
                return new DoubleMatrix44(new Double4(1.0, 0.0, 0.0, 0.0),
                                          new Double4(0.0, 1.0, 0.0, 0.0),
                                          new Double4(0.0, 0.0, 1.0, 0.0),
                                          new Double4(0.0, 0.0, 0.0, 1.0));
            }
        }

        public DoubleMatrix44(Double4 a, Double4 b, Double4 c, Double4 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public override string ToString()
        {
            // Prints the rows in a, b, c, d order, each in parentheses, using Double4's own
            // formatting for the elements.
            return "(" + a.ToString() + "), (" + b.ToString() + "), (" + c.ToString() + "), (" + d.ToString() + ")";
        }

        // transform 4d vector by the matrix
        public Double4 Transform(Double4 input)
        {
            Double4 result;

            // Each output component is the input row times one column of the matrix. Row a is
            // weighted by x, b by y, c by z and d by w.
            result.x = input.x * this.a.x + input.y * this.b.x + input.z * this.c.x + input.w * this.d.x;
            result.y = input.x * this.a.y + input.y * this.b.y + input.z * this.c.y + input.w * this.d.y;
            result.z = input.x * this.a.z + input.y * this.b.z + input.z * this.c.z + input.w * this.d.z;
            result.w = input.x * this.a.w + input.y * this.b.w + input.z * this.c.w + input.w * this.d.w;

            return result;
        }

        // transform 3d vertex by the matrix
        public Double3 Transform(Double3 input)
        {
            Double3 result;

            // Treats the point as having w = 1, so row d acts as a translation. No w is computed
            // and nothing is divided by it. Example: with identity rows a to c and d = (5,6,7,1),
            // the point (1,2,3) becomes (6,8,10).
            result.x = input.x * this.a.x + input.y * this.b.x + input.z * this.c.x + this.d.x;
            result.y = input.x * this.a.y + input.y * this.b.y + input.z * this.c.y + this.d.y;
            result.z = input.x * this.a.z + input.y * this.b.z + input.z * this.c.z + this.d.z;

            return result;
        }

        public static DoubleMatrix44 Dot(DoubleMatrix44 m1, DoubleMatrix44 m2)
        {
            // Every element is overwritten below; the zero start only satisfies struct
            // initialization.
            DoubleMatrix44 result = new DoubleMatrix44();

            // Element (row i, column j) is row i of m1 dotted with column j of m2. Under the
            // row-vector convention, Dot(m1, m2) applies m1 first and then m2.
            result.a.x = m1.a.x * m2.a.x + m1.a.y * m2.b.x + m1.a.z * m2.c.x + m1.a.w * m2.d.x;
            result.a.y = m1.a.x * m2.a.y + m1.a.y * m2.b.y + m1.a.z * m2.c.y + m1.a.w * m2.d.y;
            result.a.z = m1.a.x * m2.a.z + m1.a.y * m2.b.z + m1.a.z * m2.c.z + m1.a.w * m2.d.z;
            result.a.w = m1.a.x * m2.a.w + m1.a.y * m2.b.w + m1.a.z * m2.c.w + m1.a.w * m2.d.w;

            result.b.x = m1.b.x * m2.a.x + m1.b.y * m2.b.x + m1.b.z * m2.c.x + m1.b.w * m2.d.x;
            result.b.y = m1.b.x * m2.a.y + m1.b.y * m2.b.y + m1.b.z * m2.c.y + m1.b.w * m2.d.y;
            result.b.z = m1.b.x * m2.a.z + m1.b.y * m2.b.z + m1.b.z * m2.c.z + m1.b.w * m2.d.z;
            result.b.w = m1.b.x * m2.a.w + m1.b.y * m2.b.w + m1.b.z * m2.c.w + m1.b.w * m2.d.w;

            result.c.x = m1.c.x * m2.a.x + m1.c.y * m2.b.x + m1.c.z * m2.c.x + m1.c.w * m2.d.x;
            result.c.y = m1.c.x * m2.a.y + m1.c.y * m2.b.y + m1.c.z * m2.c.y + m1.c.w * m2.d.y;
            result.c.z = m1.c.x * m2.a.z + m1.c.y * m2.b.z + m1.c.z * m2.c.z + m1.c.w * m2.d.z;
            result.c.w = m1.c.x * m2.a.w + m1.c.y * m2.b.w + m1.c.z * m2.c.w + m1.c.w * m2.d.w;

            result.d.x = m1.d.x * m2.a.x + m1.d.y * m2.b.x + m1.d.z * m2.c.x + m1.d.w * m2.d.x;
            result.d.y = m1.d.x * m2.a.y + m1.d.y * m2.b.y + m1.d.z * m2.c.y + m1.d.w * m2.d.y;
            result.d.z = m1.d.x * m2.a.z + m1.d.y * m2.b.z + m1.d.z * m2.c.z + m1.d.w * m2.d.z;
            result.d.w = m1.d.x * m2.a.w + m1.d.y * m2.b.w + m1.d.z * m2.c.w + m1.d.w * m2.d.w;

            return result;
        }

        public static DoubleMatrix44 Transpose(DoubleMatrix44 m)
        {
            DoubleMatrix44 result;

            // Column x of m becomes row a, and likewise for the other columns. Example: m.b.x
            // moves to result.a.y.
            result.a = new Double4(m.a.x, m.b.x, m.c.x, m.d.x);
            result.b = new Double4(m.a.y, m.b.y, m.c.y, m.d.y);
            result.c = new Double4(m.a.z, m.b.z, m.c.z, m.d.z);
            result.d = new Double4(m.a.w, m.b.w, m.c.w, m.d.w);

            return result;
        }
    }
}
