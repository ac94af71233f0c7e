/*
 * Reflects compiled shader bytecode to find its constant buffers and its texture and sampler
 * bindings, creates one GPU constant buffer for each reflected buffer, and later fills and binds
 * those buffers. InitializeFrom must run first. It builds lists that share one index per constant
 * buffer, and it sizes one CPU scratch stream to the largest buffer. Each upload method reuses
 * that stream for every buffer: it rewinds it, makes each used variable current on a
 * ShaderConstantWriteContext, and fills the value from a mapper or from an override dictionary. It
 * then copies the stream into the GPU buffer with UpdateSubresource and binds the buffer to the
 * chosen stage at the same index. Dispose releases the stream, the reflection object and the GPU
 * buffers.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
    /// <summary>
    /// Mapper that shaders can use to provide access to shader parameters.
    /// </summary>
    public class ShaderConstantMap : System.IDisposable
    {
        /// <summary>
        /// GPU buffers in reflection order; entry i is filled from constantsByBuffer[i] and bound
        /// at slot i.
        /// </summary>
        private System.Collections.Generic.List<Buffer> constantBuffers = new System.Collections.Generic.List<Buffer>();

        /// <summary>
        /// Reflected constant buffer objects, in the same order as constantBuffers.
        /// </summary>
        private System.Collections.Generic.List<ConstantBuffer> constantData =
            new System.Collections.Generic.List<ConstantBuffer>();

        /// <summary>
        /// For each constant buffer, the records of its variables in reflection order; uploads walk
        /// this list to decide what to write.
        /// </summary>
        private System.Collections.Generic.List<
            System.Collections.Generic.List<ShaderConstantRecord>> constantsByBuffer =
            new System.Collections.Generic.List<System.Collections.Generic.List<ShaderConstantRecord>>();

        /// <summary>
        /// One record per distinct texture or sampler name, so that a texture and its sampler can
        /// share a single record.
        /// </summary>
        private System.Collections.Generic.List<InputBindingRecord> resourceBindings =
            new System.Collections.Generic.List<InputBindingRecord>();

        /// <summary>
        /// Scratch stream shared by every constant buffer and sized to the largest one; it stays
        /// null when the shader reports no constant buffer with a nonzero size.
        /// </summary>
        private DataStream writeStream;

        /// <summary>
        /// Reflection over the bytecode; it is created in InitializeFrom and disposed here.
        /// </summary>
        private ShaderReflection shaderRef;

        /// <summary>
        /// Supplies the device for creating buffers and the immediate context for updates and
        /// binding.
        /// </summary>
        private IDeviceContext deviceContext;

        /// <summary>
        /// Initialize the Shader Constant Map from the shaders.
        /// </summary>
        /// <param name="sct">ShaderBytecode to use to describe the Shader constants.</param>
        /// <param name="deviceContext">DeviceContext to use to create mapping.</param>
        public bool InitializeFrom(ShaderBytecode sct, IDeviceContext deviceContext)
        {
            this.deviceContext = deviceContext;
            this.shaderRef = new ShaderReflection(sct);
            // The lists are replaced rather than appended to, so calling InitializeFrom again
            // describes only the new bytecode.
            this.constantBuffers = new System.Collections.Generic.List<Buffer>();
            this.constantData = new System.Collections.Generic.List<ConstantBuffer>();
            this.constantsByBuffer = new System.Collections.Generic.List<System.Collections.Generic.List<ShaderConstantRecord>>();
            this.resourceBindings = new System.Collections.Generic.List<InputBindingRecord>();
            // Tracks the largest buffer size so one stream can hold any buffer; for example,
            // buffers of 64 and 256 bytes give 256.
            var stride = 0;
            for (var i = 0; i < this.shaderRef.Description.ConstantBuffers; i++)
            {
                // A SharpDX error or an access violation here logs and returns false; any buffers
                // created in earlier passes stay in the lists.
                try
                {
                    var constBuff = this.shaderRef.GetConstantBuffer(i);
                    this.constantData.Add(constBuff);
                    var newDescription = new System.Collections.Generic.List<ShaderConstantRecord>();
                    for (var j = 0; j < constBuff.Description.VariableCount; j++)
                    {
                        // Caches the variable, its type and both descriptions, so uploads never
                        // query reflection again.
                        var var = new ShaderConstantRecord();
                        var.Variable = constBuff.GetVariable(j);
                        var.VariableType = var.Variable.GetVariableType();
                        var.Description = var.Variable.Description;
                        var.TypeDescription = var.VariableType.Description;
                        newDescription.Add(var);
                    }

                    // This is added before the GPU buffer is created, so a throwing Buffer
                    // constructor leaves this list one entry longer than constantBuffers; the
                    // upload loops count by constantBuffers.
                    this.constantsByBuffer.Add(newDescription);
                    // Create the Buffer on the device
                    var constBufferDescription = new BufferDescription
                    {
                        BindFlags = BindFlags.ConstantBuffer,
                        CpuAccessFlags = CpuAccessFlags.None,
                        OptionFlags = ResourceOptionFlags.None,
                        SizeInBytes = constBuff.Description.Size,
                        StructureByteStride = constBuff.Description.Size,
                        Usage = ResourceUsage.Default
                    };
                    stride = System.Math.Max(stride, constBufferDescription.SizeInBytes);
                    // Default usage with no CPU access means the contents change only through
                    // UpdateSubresource in the upload methods.
                    var bufferGpu = new Buffer(deviceContext.Device, constBufferDescription);
                    this.constantBuffers.Add(bufferGpu);
                }
                catch (SharpDXException sdx)
                {
                    ConsoleOutput.Error("Generic D3DX exception in ShaderConstantMap. Shader will not work correctly. \n" + sdx.Message);
                    return false;
                }
                catch (System.AccessViolationException ex)
                {
                    ConsoleOutput.Error("Generic Access Violation in ShaderConstantMap. Shader will not work correctly. \n" + ex.Message);
                    return false;
                }
            }

            // Setup the stream for constant upload
            if (stride > 0)
            {
                // The stream is created write-only, because it serves only as the source pointer
                // for UpdateSubresource.
                this.writeStream = new DataStream(stride, false, true);
            }

            // Only texture and sampler bindings are recorded; any other kind of bound resource is
            // ignored here.
            for (var i = 0; i < this.shaderRef.Description.BoundResources; i++)
            {
                var resourceBind = this.shaderRef.GetResourceBindingDescription(i);
                if (resourceBind.Type == ShaderInputType.Texture || resourceBind.Type == ShaderInputType.Sampler)
                {
                    var found = false;
                    foreach (var r in this.resourceBindings)
                    {
                        // Compares against the incoming resource's full name. A texture therefore
                        // joins an earlier sampler record whose trimmed name equals it, while a
                        // sampler joins only a record that already holds its untrimmed name.
                        if (r.Name == resourceBind.Name)
                        {
                            found = true;
                            if (resourceBind.Type == ShaderInputType.Texture)
                            {
                                // The record is a class, so setting the property updates the entry
                                // already in the list.
                                r.TextureBinding = resourceBind;
                            }
                            else if (resourceBind.Type == ShaderInputType.Sampler)
                            {
                                r.SamplerBinding = resourceBind;
                            }
                        }
                    }

                    if (!found)
                    {
                        var newB = new InputBindingRecord();
                        if (resourceBind.Type == ShaderInputType.Texture)
                        {
                            newB.TextureBinding = resourceBind;
                            newB.Name = resourceBind.Name;
                        }
                        else if (resourceBind.Type == ShaderInputType.Sampler)
                        {
                            newB.SamplerBinding = resourceBind;
                            // Drops the last three characters, so a sampler named "DiffuseXyz" is
                            // stored as "Diffuse". A name shorter than three characters makes
                            // Substring throw, and this code is outside the try block.
                            newB.Name = resourceBind.Name.Substring(0, resourceBind.Name.Length - 3);
                        }

                        this.resourceBindings.Add(newB);
                    }
                }
            }

            // Reached only after every constant buffer has been created on the device.
            return true;
        }

        /// <summary>
        /// Write the constant data for the shader.
        /// </summary>
        /// <param name="shaderContext">IShaderValueProductionContext with which to produce the shader variables.</param>
        /// <param name="shaderConstantMapper">IShaderConstantMapper to use to generate the shader variables.</param>
        /// <param name="type">ShaderTypeEnum to identify the type of shader constant(s) to upload.</param>
        public void UploadConstantsForShader(IShaderValueProductionContext shaderContext,
            IShaderConstantMapper shaderConstantMapper,
            ShaderTypeEnum type)
        {
            // Assigning the writer to the production context lets the mapper reach the current
            // constant and the shared stream.
            var writeCtx = new ShaderConstantWriteContext(this.deviceContext, this.writeStream);
            shaderContext.Writer = writeCtx;
            for (var i = 0; i < this.constantBuffers.Count; i++)
            {
                var gpuBuf = this.constantBuffers[i];
                // Each buffer is written from offset 0 of the same stream.
                this.writeStream.Seek(0, System.IO.SeekOrigin.Begin);
                var buffDesc = this.constantsByBuffer[i];
                foreach (var constantMap in buffDesc)
                {
                    // Variables the shader never reads are skipped, so their bytes keep whatever
                    // the stream held from an earlier buffer or upload.
                    if (constantMap.Description.Flags.HasFlag(ShaderVariableFlags.Used))
                    {
                        // Must come before ProduceConstant so that the value the mapper produces
                        // is tied to this variable's description.
                        writeCtx.SetCurrentConstant(constantMap);
                        var retval = shaderConstantMapper.ProduceConstant(constantMap.Description.Name, shaderContext);
                        // An unmapped name aborts the call, but buffers with lower indices have
                        // already been updated and bound.
                        if (!retval)
                        {
                            throw new System.ApplicationException("Shader Constant (" + constantMap.Description.Name +
                                                                  ") not found in mapper.");
                        }
                    }
                }

                this.writeStream.Seek(0, System.IO.SeekOrigin.Begin);
                // Copies from the start of the stream into the GPU buffer; the stream is at least
                // as large as any buffer because InitializeFrom sized it to the maximum.
                this.deviceContext.ImmediateContext.UpdateSubresource(new DataBox(writeStream.DataPointer), gpuBuf);

                // Binds at the buffer's index in reflection order on the stage selected by type.
                this.SetConstantBufferByType(type, gpuBuf, i);
            }

            // Texture and sampler records are produced after all constant buffers, by record name,
            // with the record set as the current input binding instead of a constant.
            foreach (var resource in this.resourceBindings)
            {
                writeCtx.SetCurrentInputBinding(resource);
                var retval = shaderConstantMapper.ProduceConstant(resource.Name, shaderContext);
                if (!retval)
                {
                    throw new System.ApplicationException("Shader Constant (" + resource.Name +
                                                          ") not found in mapper.");
                }
            }
        }

        /// <summary>
        /// Routes the bind to the stage's SetConstantBuffer; any other enum value binds nothing,
        /// although the buffer has already been updated.
        /// </summary>
        private void SetConstantBufferByType(ShaderTypeEnum type, Buffer gpuBuf, int i)
        {
            switch (type)
            {
                case ShaderTypeEnum.Vertex:
                    this.deviceContext.ImmediateContext.VertexShader.SetConstantBuffer(i, gpuBuf);
                    break;
                case ShaderTypeEnum.Pixel:
                    this.deviceContext.ImmediateContext.PixelShader.SetConstantBuffer(i, gpuBuf);
                    break;
                case ShaderTypeEnum.Compute:
                    this.deviceContext.ImmediateContext.ComputeShader.SetConstantBuffer(i, gpuBuf);
                    break;
                case ShaderTypeEnum.Geometry:
                    this.deviceContext.ImmediateContext.GeometryShader.SetConstantBuffer(i, gpuBuf);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Write the constant data for the shader, with overrides.
        /// </summary>
        /// <param name="shaderContext">IShaderValueProductionContext with which to produce the shader variables.</param>
        /// <param name="shaderConstantMapper">IShaderConstantMapper to use to generate the shader variables.</param>
        /// <param name="data">Override values by constant name.</param>
        /// <param name="type">ShaderTypeEnum to identify the type of shader constant(s) to upload.</param>
        public void UploaConstantsForShaderWithOverrides(IShaderValueProductionContext shaderContext,
            IShaderConstantMapper shaderConstantMapper, System.Collections.Generic.Dictionary<string, object> data, ShaderTypeEnum type)
        {
            // Follows the same flow as UploadConstantsForShader, except that dictionary entries
            // take the place of the mapper. Texture and sampler records are not produced here.
            var writeCtx = new ShaderConstantWriteContext(this.deviceContext, this.writeStream);
            shaderContext.Writer = writeCtx;
            for (var i = 0; i < this.constantBuffers.Count; i++)
            {
                var gpuBuf = this.constantBuffers[i];
                this.writeStream.Seek(0, System.IO.SeekOrigin.Begin);
                var buffDesc = this.constantsByBuffer[i];
                foreach (var constantMap in buffDesc)
                {
                    if (constantMap.Description.Flags.HasFlag(ShaderVariableFlags.Used))
                    {
                        writeCtx.SetCurrentConstant(constantMap);
                        // Check override
                        if (data.TryGetValue(constantMap.Description.Name, out var val))
                        {
                            // The raw override object is handed to the write context, which writes
                            // it for the constant set just above.
                            writeCtx.SetCurrentParameter(val);                                                        
                        }
                        else
                        {
                            var retval = shaderConstantMapper.ProduceConstant(constantMap.Description.Name, shaderContext);
                            if (!retval)
                            {
                                throw new System.ApplicationException("Shader Constant (" + constantMap.Description.Name +
                                                                      ") not found in mapper.");
                            }
                        }
                    }
                }

                this.writeStream.Seek(0, System.IO.SeekOrigin.Begin);
                this.deviceContext.ImmediateContext.UpdateSubresource(new DataBox(writeStream.DataPointer), gpuBuf);

                this.SetConstantBufferByType(type, gpuBuf, i);
            }
        }

        /// <summary>
        /// Write the constant data for the shader only with override data.
        /// </summary>
        /// <param name="data">Override values by constant name.</param>
        /// <param name="type">ShaderTypeEnum to identify the type of shader constant(s) to upload.</param>
        public void UploadProvidedConstantsForShader(System.Collections.Generic.Dictionary<string, 
            object> data, ShaderTypeEnum type)
        {
            // No mapper or production context is involved, and nothing is assigned as a writer.
            var writeCtx = new ShaderConstantWriteContext(this.deviceContext, this.writeStream);
            for (var i = 0; i < this.constantBuffers.Count; i++)
            {
                var gpuBuf = this.constantBuffers[i];
                this.writeStream.Seek(0, System.IO.SeekOrigin.Begin);
                var buffDesc = this.constantsByBuffer[i];
                foreach (var constantMap in buffDesc)
                {
                    if (constantMap.Description.Flags.HasFlag(ShaderVariableFlags.Used))
                    {
                        writeCtx.SetCurrentConstant(constantMap);
                        // Check override
                        if (data.TryGetValue(constantMap.Description.Name, out var val))
                        {
                            writeCtx.SetCurrentParameter(val);
                        } 
                    }
                }

                this.writeStream.Seek(0, System.IO.SeekOrigin.Begin);
                this.deviceContext.ImmediateContext.UpdateSubresource(new DataBox(writeStream.DataPointer), gpuBuf);

                this.SetConstantBufferByType(type, gpuBuf, i);
            }
        }
        
        /// <summary>
        /// Struct to describe the individual shader constant in code.
        /// </summary>
        public class ShaderConstantRecord
        {
            /// <summary>
            /// Reflection handle for the variable, kept together with its type and both
            /// descriptions.
            /// </summary>
            public ShaderReflectionVariable Variable { get; set; }

            public ShaderReflectionType VariableType { get; set; }

            /// <summary>
            /// The upload methods read Flags from this description to skip unused variables, and
            /// Name to look up the mapper or the override.
            /// </summary>
            public ShaderVariableDescription Description { get; set; }

            public ShaderTypeDescription TypeDescription { get; set; }
        }

        /// <summary>
        /// Metadata descriptor for a texture and sampler bound in the shader.
        /// </summary>
        public class InputBindingRecord
        {
            /// <summary>
            /// Qualified name of resource.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Description of the texture access in the shader.
            /// </summary>
            public InputBindingDescription TextureBinding { get; set; }

            /// <summary>
            /// Description of the sampler access in the shader.
            /// </summary>
            public InputBindingDescription SamplerBinding { get; set; }
        }

        /// <summary>
        /// Enumeration used to describe the type of shader (vertex, pixel, etc.)
        /// </summary>
        public enum ShaderTypeEnum
        {
            /// <summary>
            /// Vertex shader.
            /// </summary>
            Vertex = 0,

            /// <summary>
            /// Pixel shader.
            /// </summary>
            Pixel = 1,

            /// <summary>
            /// Compute shader.
            /// </summary>
            Compute,

            /// <summary>
            /// Geometry shader.
            /// </summary>
            Geometry,
        }

        /// <summary>
        /// Makes Dispose idempotent; a second call returns at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Release the resources for the map.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // No finalizer is declared in this class, so this matters only for a subclass that
            // adds one.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, no managed resources are touched; only the disposed flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            {
                this.writeStream?.Dispose();
                this.writeStream = null;
                this.shaderRef?.Dispose();
                this.shaderRef = null;
                foreach (var buffer in this.constantBuffers)
                {
                    buffer?.Dispose();
                }

                // After the buffers are disposed, the lists are emptied so that no disposed buffer
                // remains reachable through them.
                this.constantBuffers.Clear();
                this.constantData.Clear();
                this.resourceBindings.Clear();
            }

            this._disposed = true;
        }
    }
}
