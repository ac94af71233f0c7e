/*
 * Serialises CPU-side values into a mapped constant buffer stream and binds textures for a shader.
 * A caller first selects a constant with SetCurrentConstant, which seeks the stream to that
 * constant's start offset, and then calls one SetCurrentParameter overload, which writes
 * sequentially from there. The object overload maps the runtime type to a typed overload through a
 * static lookup. The typed overloads read the current constant's reflected type description to
 * choose row or column order, vector width and padding. Texture parameters skip the stream and use
 * the binding record set by SetCurrentInputBinding together with the device context.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using SharpDX;
using SharpDX.Direct3D11;
using Color3 = Daldarix.Common.Base.Types.Color3;
using Color4 = Daldarix.Common.Base.Types.Color4;
using Plane = Daldarix.Common.Base.GeometryMath.Plane;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
	public class ShaderConstantWriteContext
	{
        /// <summary>
        /// Every write lands at this stream's current position rather than at a stored offset, so
        /// writes without a new SetCurrentConstant continue directly after the previous value.
        /// </summary>
        private DataStream buffer;
        private IDeviceContext deviceContext;
        /// <summary>
        /// Reflection record of the constant being written; its Class and ColumnCount decide matrix
        /// order and vector width in the overloads below.
        /// </summary>
        private ShaderConstantMap.ShaderConstantRecord currentConstant;
        /// <summary>
        /// Read only by the ITextureUsage overload, for its texture and sampler bind points.
        /// </summary>
        private ShaderConstantMap.InputBindingRecord currentInputBinding;

        /// <summary>
        /// Helper dictionary since we try to switch depending on parameter type int the future.
        /// </summary>
        [Obfuscation(Exclude = true)]
            private enum InternalParameterTypes
            {
                Float, 
                Float2, 
                Float3, 
                Float4, 
                Color3, 
                Color3F, 
                Color4, 
                Color4F, 
                Matrix34, 
                Matrix44, 
                Matrix33, 
                Plane, 
                Int, 
                FloatArray, 
                Float2Array, 
                Float3Array, 
                Float4Array, 
                Color3Array, 
                Color3FArray, 
                Color4Array, 
                Color4FArray, 
                Matrix34Array, 
                Matrix44Array, 
                Matrix33Array, 
                PlaneArray, 
                IntArray, 
                Int2, 
                /// <summary>
                /// Bool has no entry in parameterSwitchAccelerator, so a boxed bool reaches the
                /// default case of SetCurrentParameter(object) and throws.
                /// </summary>
                Bool, 
                Invalid 
            };

        /// <summary>
        /// Keyed by the hash code of the value's runtime Type rather than by the Type itself, and
        /// built once as a static. A value whose type is not listed falls back to Invalid.
        /// </summary>
        private static Dictionary<int, InternalParameterTypes> parameterSwitchAccelerator = new Dictionary<int, InternalParameterTypes>
        {
            { typeof(float).GetHashCode(), InternalParameterTypes.Float },
            { typeof(Float2).GetHashCode(), InternalParameterTypes.Float2 },
            { typeof(Float3).GetHashCode(), InternalParameterTypes.Float3 },
            { typeof(Float4).GetHashCode(), InternalParameterTypes.Float4 },
            { typeof(Color3).GetHashCode(), InternalParameterTypes.Color3 },
            { typeof(Color3F).GetHashCode(), InternalParameterTypes.Color3F },
            { typeof(Color4).GetHashCode(), InternalParameterTypes.Color4 },
            { typeof(Color4F).GetHashCode(), InternalParameterTypes.Color4F },
            { typeof(Matrix34).GetHashCode(), InternalParameterTypes.Matrix34 },
            { typeof(Matrix44).GetHashCode(), InternalParameterTypes.Matrix44 },
            { typeof(Matrix33).GetHashCode(), InternalParameterTypes.Matrix33 },
            { typeof(Plane).GetHashCode(), InternalParameterTypes.Plane },
            { typeof(int).GetHashCode(), InternalParameterTypes.Int },
            { typeof(float[]).GetHashCode(), InternalParameterTypes.FloatArray },
            { typeof(Float2[]).GetHashCode(), InternalParameterTypes.Float2Array },
            { typeof(Float3[]).GetHashCode(), InternalParameterTypes.Float3Array },
            { typeof(Float4[]).GetHashCode(), InternalParameterTypes.Float4Array },
            { typeof(Color3[]).GetHashCode(), InternalParameterTypes.Color3Array },
            { typeof(Color3F[]).GetHashCode(), InternalParameterTypes.Color3FArray },
            { typeof(Color4[]).GetHashCode(), InternalParameterTypes.Color4Array },
            { typeof(Color4F[]).GetHashCode(), InternalParameterTypes.Color4FArray },
            { typeof(Matrix34[]).GetHashCode(), InternalParameterTypes.Matrix34Array },
            { typeof(Matrix44[]).GetHashCode(), InternalParameterTypes.Matrix44Array },
            { typeof(Matrix33[]).GetHashCode(), InternalParameterTypes.Matrix33Array },
            { typeof(Plane[]).GetHashCode(), InternalParameterTypes.PlaneArray },
            { typeof(int[]).GetHashCode(), InternalParameterTypes.IntArray },
            { typeof(Int2).GetHashCode(), InternalParameterTypes.Int2 }
        };

		/// <summary>
		/// The constructor neither seeks nor clears the stream; the first SetCurrentConstant sets
		/// the write position.
		/// </summary>
		public ShaderConstantWriteContext(IDeviceContext deviceContext, DataStream curbuf)
		{
			buffer = curbuf;
            this.deviceContext = deviceContext;
        }

        public void SetCurrentConstant(ShaderConstantMap.ShaderConstantRecord rec)
        {
            // Must come before the parameter write, because every overload below reads this record
            // and writes from the position sought here.
            currentConstant = rec;
            // set the correct position in the cbuffer
            buffer.Seek(currentConstant.Description.StartOffset, SeekOrigin.Begin);
        }

        public void SetCurrentInputBinding(ShaderConstantMap.InputBindingRecord inputBinding)
        {
            currentInputBinding = inputBinding;
        }

		/// <summary>
		/// Dispatches a boxed value to the matching typed overload; each cast unboxes or converts
		/// to exactly the listed type.
		/// </summary>
		public void SetCurrentParameter(object data)
		{
		    InternalParameterTypes paramType;
		    // data must not be null because GetType is called on it. The hash of its runtime type
		    // picks the enum value, and that value selects the cast and the overload.
		    if (!parameterSwitchAccelerator.TryGetValue(data.GetType().GetHashCode(), out paramType))
		    {
		        paramType = InternalParameterTypes.Invalid;
            }
            switch (paramType)
			{
			case InternalParameterTypes.Float:
				SetCurrentParameter((float)data);
				break;
			case InternalParameterTypes.Float3:
				SetCurrentParameter((Float3)data);
				break;
			case InternalParameterTypes.Float4:
				SetCurrentParameter((Float4)data);
				break;
			case InternalParameterTypes.Color3:
				SetCurrentParameter((Color3)data);
				break;
			case InternalParameterTypes.Color3F:
				SetCurrentParameter((Color3F)data);
				break;
			case InternalParameterTypes.Color4:
				SetCurrentParameter((Color4)data);
				break;
			case InternalParameterTypes.Color4F:
				SetCurrentParameter((Color4F)data);
				break;
			case InternalParameterTypes.Matrix34:
				SetCurrentParameter((Matrix34)data);
				break;
			case InternalParameterTypes.Matrix44:
				SetCurrentParameter((Matrix44)data);
				break;
			case InternalParameterTypes.Matrix33:
				SetCurrentParameter((Matrix33)data);
				break;
			case InternalParameterTypes.Plane:
				SetCurrentParameter((Plane)data);
				break;
			case InternalParameterTypes.Float2:
				SetCurrentParameter((Float2)data);
				break;
			case InternalParameterTypes.Int:
				SetCurrentParameter((int)data);
				break;
			case InternalParameterTypes.FloatArray:
				SetCurrentParameter((float[])data);
				break;
			case InternalParameterTypes.Float2Array:
				SetCurrentParameter((Float2[])data);
				break;
			case InternalParameterTypes.Float3Array:
				SetCurrentParameter((Float3[])data);
				break;
			case InternalParameterTypes.Float4Array:
				SetCurrentParameter((Float4[])data);
				break;
			case InternalParameterTypes.Color3Array:
				SetCurrentParameter((Color3[])data);
				break;
			case InternalParameterTypes.Color3FArray:
				SetCurrentParameter((Color3F[])data);
				break;
			case InternalParameterTypes.Color4Array:
				SetCurrentParameter((Color4[])data);
				break;
			case InternalParameterTypes.Color4FArray:
				SetCurrentParameter((Color4F[])data);
				break;
			case InternalParameterTypes.Matrix34Array:
				SetCurrentParameter((Matrix34[])data);
				break;
			case InternalParameterTypes.Matrix44Array:
				SetCurrentParameter((Matrix44[])data);
				break;
			case InternalParameterTypes.Matrix33Array:
				SetCurrentParameter((Matrix33[])data);
				break;
			case InternalParameterTypes.PlaneArray:
				SetCurrentParameter((Plane[])data);
				break;
			case InternalParameterTypes.IntArray:
				SetCurrentParameter((int[])data);
				break;
            case InternalParameterTypes.Int2:
                SetCurrentParameter((Int2)data);
                break;
			default:
				// Reached for any type without an entry, such as bool or an ITextureUsage
				// implementation; a texture has to be passed to its typed overload directly.
				throw new MinorApplicationException("Unknown type for shader constant.");
			}
		}

        public void SetCurrentParameter(Matrix34 matrix)
        {
            // Column-major output is 12 floats (48 bytes): register 0 holds a.x, b.x, c.x, d.x,
            // register 1 the y components and register 2 the z components. The row-major branch
            // writes a, b and c, each padded to four floats, then d as three floats, 15 floats in
            // all. Any other class writes nothing.
            if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixColumns)
            {
                buffer.Write(matrix.a.x); buffer.Write(matrix.b.x); buffer.Write(matrix.c.x); buffer.Write(matrix.d.x);
                buffer.Write(matrix.a.y); buffer.Write(matrix.b.y); buffer.Write(matrix.c.y); buffer.Write(matrix.d.y);
                buffer.Write(matrix.a.z); buffer.Write(matrix.b.z); buffer.Write(matrix.c.z); buffer.Write(matrix.d.z);
            }
            else if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixRows)
            {
                buffer.Write(matrix.a.x); buffer.Write(matrix.a.y); buffer.Write(matrix.a.z); buffer.Write(0f);
                buffer.Write(matrix.b.x); buffer.Write(matrix.b.y); buffer.Write(matrix.b.z); buffer.Write(0f);
                buffer.Write(matrix.c.x); buffer.Write(matrix.c.y); buffer.Write(matrix.c.z); buffer.Write(0f);
                buffer.Write(matrix.d.x); buffer.Write(matrix.d.y); buffer.Write(matrix.d.z);
            }
        }

        /// <summary>
        /// Applies the single-matrix layouts to each element, and an empty array writes nothing. In
        /// the column form each element takes 12 floats (48 bytes), so element k starts 48*k bytes
        /// after the constant's offset.
        /// </summary>
        public void SetCurrentParameter(Matrix34[] matrices)
        {
            if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixColumns)
            {
                foreach (Matrix34 matrix in matrices)
                {
                    buffer.Write(matrix.a.x); buffer.Write(matrix.b.x); buffer.Write(matrix.c.x); buffer.Write(matrix.d.x);
                    buffer.Write(matrix.a.y); buffer.Write(matrix.b.y); buffer.Write(matrix.c.y); buffer.Write(matrix.d.y);
                    buffer.Write(matrix.a.z); buffer.Write(matrix.b.z); buffer.Write(matrix.c.z); buffer.Write(matrix.d.z);
                }
            }
            else if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixRows)
            {
                foreach (Matrix34 matrix in matrices)
                {
                    // Every element is padded after d.z, so the next element starts on its own
                    // register.
                    buffer.Write(matrix.a.x); buffer.Write(matrix.a.y); buffer.Write(matrix.a.z); buffer.Write(0f);
                    buffer.Write(matrix.b.x); buffer.Write(matrix.b.y); buffer.Write(matrix.b.z); buffer.Write(0f);
                    buffer.Write(matrix.c.x); buffer.Write(matrix.c.y); buffer.Write(matrix.c.z); buffer.Write(0f);
                    buffer.Write(matrix.d.x); buffer.Write(matrix.d.y); buffer.Write(matrix.d.z); buffer.Write(0f);
                }
            }
        }

        public void SetCurrentParameter(Matrix44 matrix)
        {
            // Here rows write a, b, c and d in order and columns write the transpose.
            if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixRows)
            {
                buffer.Write(matrix.a.x); buffer.Write(matrix.a.y); buffer.Write(matrix.a.z); buffer.Write(matrix.a.w);
                buffer.Write(matrix.b.x); buffer.Write(matrix.b.y); buffer.Write(matrix.b.z); buffer.Write(matrix.b.w);
                buffer.Write(matrix.c.x); buffer.Write(matrix.c.y); buffer.Write(matrix.c.z); buffer.Write(matrix.c.w);
                buffer.Write(matrix.d.x); buffer.Write(matrix.d.y); buffer.Write(matrix.d.z); buffer.Write(matrix.d.w);
            }
            else if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixColumns)
            {
                buffer.Write(matrix.a.x); buffer.Write(matrix.b.x); buffer.Write(matrix.c.x); buffer.Write(matrix.d.x);
                buffer.Write(matrix.a.y); buffer.Write(matrix.b.y); buffer.Write(matrix.c.y); buffer.Write(matrix.d.y);
                buffer.Write(matrix.a.z); buffer.Write(matrix.b.z); buffer.Write(matrix.c.z); buffer.Write(matrix.d.z);
                buffer.Write(matrix.a.w); buffer.Write(matrix.b.w); buffer.Write(matrix.c.w); buffer.Write(matrix.d.w);
            }

        }

        /// <summary>
        /// Each element takes 16 floats (64 bytes), so element 2 starts 128 bytes after the
        /// constant's offset.
        /// </summary>
        public void SetCurrentParameter(Matrix44[] matrices)
        {
            if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixRows)
            {
                foreach (Matrix44 matrix in matrices)
                {
                    buffer.Write(matrix.a.x); buffer.Write(matrix.a.y); buffer.Write(matrix.a.z); buffer.Write(matrix.a.w);
                    buffer.Write(matrix.b.x); buffer.Write(matrix.b.y); buffer.Write(matrix.b.z); buffer.Write(matrix.b.w);
                    buffer.Write(matrix.c.x); buffer.Write(matrix.c.y); buffer.Write(matrix.c.z); buffer.Write(matrix.c.w);
                    buffer.Write(matrix.d.x); buffer.Write(matrix.d.y); buffer.Write(matrix.d.z); buffer.Write(matrix.d.w);
                }
            }
            else if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixColumns)
            {
                foreach (Matrix44 matrix in matrices)
                {
                    buffer.Write(matrix.a.x); buffer.Write(matrix.b.x); buffer.Write(matrix.c.x); buffer.Write(matrix.d.x);
                    buffer.Write(matrix.a.y); buffer.Write(matrix.b.y); buffer.Write(matrix.c.y); buffer.Write(matrix.d.y);
                    buffer.Write(matrix.a.z); buffer.Write(matrix.b.z); buffer.Write(matrix.c.z); buffer.Write(matrix.d.z);
                    buffer.Write(matrix.a.w); buffer.Write(matrix.b.w); buffer.Write(matrix.c.w); buffer.Write(matrix.d.w);
                }
            }

        }

        public void SetCurrentParameter(Matrix33 matrix)
        {
            // For MatrixRows this writes a, b and c in their own order, and for MatrixColumns it
            // writes the transpose. Each register holds three floats plus one padding zero, except
            // the last.
            if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixRows)
            {
                buffer.Write(matrix.a.x); buffer.Write(matrix.a.y); buffer.Write(matrix.a.z); buffer.Write(0f);
                buffer.Write(matrix.b.x); buffer.Write(matrix.b.y); buffer.Write(matrix.b.z); buffer.Write(0f);
                buffer.Write(matrix.c.x); buffer.Write(matrix.c.y); buffer.Write(matrix.c.z);
            }
            else if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixColumns)
            {
                buffer.Write(matrix.a.x); buffer.Write(matrix.b.x); buffer.Write(matrix.c.x); buffer.Write(0f);
                buffer.Write(matrix.a.y); buffer.Write(matrix.b.y); buffer.Write(matrix.c.y); buffer.Write(0f);
                buffer.Write(matrix.a.z); buffer.Write(matrix.b.z); buffer.Write(matrix.c.z);
            }
        }

        public void SetCurrentParameter(Matrix33[] matrices)
        {
            // Unlike the single Matrix33 overload, every element here ends with a padding zero,
            // including the last. Each element takes 12 floats, so element k begins 48*k bytes in.
            if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixRows)
            {
                foreach (Matrix33 matrix in matrices)
                {

                    buffer.Write(matrix.a.x); buffer.Write(matrix.a.y); buffer.Write(matrix.a.z); buffer.Write(0f);
                    buffer.Write(matrix.b.x); buffer.Write(matrix.b.y); buffer.Write(matrix.b.z); buffer.Write(0f);
                    buffer.Write(matrix.c.x); buffer.Write(matrix.c.y); buffer.Write(matrix.c.z); buffer.Write(0f);
                }
            }
            else if (currentConstant.TypeDescription.Class == SharpDX.D3DCompiler.ShaderVariableClass.MatrixColumns)
            {
                foreach (Matrix33 matrix in matrices)
                {
                    buffer.Write(matrix.a.x); buffer.Write(matrix.b.x); buffer.Write(matrix.c.x); buffer.Write(0f);
                    buffer.Write(matrix.a.y); buffer.Write(matrix.b.y); buffer.Write(matrix.c.y); buffer.Write(0f);
                    buffer.Write(matrix.a.z); buffer.Write(matrix.b.z); buffer.Write(matrix.c.z); buffer.Write(0f);
                }
            }
        }

        /// <summary>
        /// Scalar writes ignore the type description and write exactly four bytes at the current
        /// position.
        /// </summary>
        public void SetCurrentParameter(float f)
        {
            buffer.Write(f);
        }

        /// <summary>
        /// Packs the floats tightly, four bytes each with no per-element register padding, so a
        /// three-element array takes 12 bytes.
        /// </summary>
        public void SetCurrentParameter(float[] fs)
        {
            buffer.WriteRange(fs);
        }

        public void SetCurrentParameter(int i)
        {
            buffer.Write(i);
        }

        /// <summary>
        /// Like the float array, the ints are written back to back without padding.
        /// </summary>
        public void SetCurrentParameter(int[] i)
        {
            buffer.WriteRange(i);
        }

        public void SetCurrentParameter(Int2 i)
        {
            // Writes 8 bytes, x then y, without padding out to a full register.
            buffer.Write(i.x);
            buffer.Write(i.y);
        }

        public void SetCurrentParameter(Float2 f)
        {
            // Always written as a four-component vector (16 bytes), whatever the constant's column
            // count.
            var vec = f.ToVector4();
            buffer.Write(vec);
        }

        public void SetCurrentParameter(Float2[] fs)
        {
            // Each element also takes a 16-byte register, so n Float2 values write 16*n bytes.
            foreach (Float2 f in fs)
            {
                Vector4 vec = f.ToVector4();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameter(Float3 f)
        {
            // Width follows the reflected column count: 4 writes a four-component vector (16
            // bytes), 3 writes 12 bytes, and any other count writes nothing.
            if (currentConstant.TypeDescription.ColumnCount == 4)
            {
                var vec = f.ToVector4();
                buffer.Write(vec);
                return;
            }
            else if (currentConstant.TypeDescription.ColumnCount == 3)
            {
                var vec = f.ToVector3();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameter(Float3[] fs)
        {
            // Array elements are always widened to four components regardless of ColumnCount, so
            // each starts on its own 16-byte register.
            foreach (Float3 f in fs)
            {
                Vector4 vec = f.ToVector4();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameter(Float4 f)
        {
            var vec = f.ToVector4();
            buffer.Write(vec);
        }

        /// <summary>
        /// Each Float4 already fills one register, so n elements write 16*n bytes.
        /// </summary>
        public void SetCurrentParameter(Float4[] fs)
        {
            foreach (Float4 f in fs)
            {
                Vector4 vec = f.ToVector4();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameterInvGamma(Color3 c)
        {
            // Converts to the floating-point colour, applies InvGamma and writes through the
            // Color3F overload, so the same column-count rule decides whether W is written.
            SetCurrentParameter(c.ToColor3F().InvGamma());
        }

        public void SetCurrentParameter(Color3 c) 
        {
            // X, Y and Z are always written and W only when the constant has four columns, so a
            // three-column constant takes 12 bytes and a four-column constant takes 16.
            var vec = c.ToVector4();
            buffer.Write(vec.X);
            buffer.Write(vec.Y);
            buffer.Write(vec.Z);

            if (currentConstant.TypeDescription.ColumnCount == 4)
            {
                buffer.Write(vec.W);
            }
        }

        public void SetCurrentParameter(Color3[] cs)
        {
            foreach (Color3 c in cs)
            {
                // Arrays ignore ColumnCount and write all four components of each element.
                Vector4 vec = c.ToVector4();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameterInvGamma(Color3F c)
        {
            SetCurrentParameter(c.InvGamma());
        }

        public void SetCurrentParameter(Color3F c) 
        {
            // Follows the same column-count rule as the Color3 overload.
            var vec = c.ToVector4();
            buffer.Write(vec.X);
            buffer.Write(vec.Y);
            buffer.Write(vec.Z);

            if (currentConstant.TypeDescription.ColumnCount == 4)
            {
                buffer.Write(vec.W);
            }
        }

        public void SetCurrentParameter(Color3F[] cs)
        {
            foreach (Color3F c in cs)
            {
                Vector4 vec = c.ToVector4();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameterInvGamma(Color4 c)
        {
            // Converts to Color4F before applying InvGamma, then writes 16 bytes through the
            // Color4F overload.
            SetCurrentParameter(c.ToColor4F().InvGamma());
        }

        public void SetCurrentParameter(Color4 c)
        {
            // Always 16 bytes, independent of the type description.
            var vec = c.ToVector4();
            buffer.Write(vec);
        }


        public void SetCurrentParameter(Color4[] cs)
        {
            foreach (Color4 c in cs)
            {
                Vector4 vec = c.ToVector4();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameterInvGamma(Color4F c)
        {
            SetCurrentParameter(c.InvGamma());
        }

        public void SetCurrentParameter(Color4F c)
        {
            var vec = c.ToVector4();
            buffer.Write(vec);
        }

        public void SetCurrentParameter(Color4F[] cs)
        {
            foreach (Color4F c in cs)
            {
                Vector4 vec = c.ToVector4();
                buffer.Write(vec);
            }
        }

        public void SetCurrentParameter(Plane p)
        {
            // The normal goes to xyz and the distance to w, filling one 16-byte register.
            Vector4 vec = new Vector4(p.Normal.X, p.Normal.Y, p.Normal.Z, p.Distance);
            buffer.Write(vec);
        }


        public void SetCurrentParameter(Plane[] ps)
        {
            foreach (Plane p in ps)
            {
                // A null entry is replaced by (0, 1, 0, 0), a plane with normal along +Y at
                // distance 0. The array therefore still writes one register per element, and later
                // entries stay at their indices.
                if (p != null)
                {
                    Vector4 vec = new Vector4(p.Normal.X, p.Normal.Y, p.Normal.Z, p.Distance);
                    buffer.Write(vec);
                }
                else
                {
                    buffer.Write(new Vector4(0f, 1f, 0f, 0f));
                }
            }
        }

        public void SetCurrentParameter(ITextureUsage tex)
        {
            // This overload binds rather than writes, so the stream is untouched. The bind points
            // come from the record set by SetCurrentInputBinding, which must be called first.
            tex.ActivateTexture(deviceContext, currentInputBinding.TextureBinding.BindPoint, currentInputBinding.SamplerBinding.BindPoint);
        }
	}
}
