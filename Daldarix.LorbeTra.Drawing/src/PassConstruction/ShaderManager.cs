using Daldarix.Common.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// This is an extension of the ShaderManager for LorbeTra.Drawing.
    ///
    /// It is located here, so that SharpDx can be used.
    /// </summary>
    public class ShaderManager : IShaderManager, IDisposable
    {
        private readonly IShaderDescriptionBuilder shaderDescriptionBuilder;
        private readonly IShaderTextConstructor shaderTextConstructor;
        private readonly IShaderCompiler shaderCompiler;
        private readonly IShaderFragmentSequenceGenerator shaderFragmentSequenceGenerator;
        private readonly IDeviceContext deviceContext;
        private readonly IShaderConstantMapper shaderConstantMapper;
        private readonly IShaderDiskCache shaderDiskCache;

        private readonly ComputeShaderCompiler computeShaderCompiler;
        private readonly GeometryShaderCompiler _geometryShaderCompiler;

        private IGeneratedShader defaultShader;
        private IGeneratedShaderSequence defaultSequence;

        #region Data
        /// <summary>
        /// Sequences are grouped by the description's hash code, and the inner dictionary tells
        /// apart descriptions whose hashes collide. A lookup must match both levels.
        /// </summary>
        private readonly Dictionary<int, Dictionary<ShaderDescription, GeneratedShaderSequence>> shaderSequences = new Dictionary<int, Dictionary<Daldarix.LorbeTra.Drawing.Shader.Base.ShaderDescription, Daldarix.LorbeTra.Drawing.Shader.Manage.GeneratedShaderSequence>>();
        /// <summary>
        /// Compiled shaders are keyed by function sequence, so different descriptions that split
        /// into the same function reuse one shader instance.
        /// </summary>
        private readonly Dictionary<ShaderFunctionSequence, IGeneratedShader> shaders = new Dictionary<ShaderFunctionSequence, IGeneratedShader>();

        private readonly Dictionary<string, GeneratedComputeShader> resourceComputeShaders = new Dictionary<string, GeneratedComputeShader>();
        private readonly Dictionary<string, GeneratedGeometryShader> _resourceGeometryShaders = new Dictionary<string, GeneratedGeometryShader>();
        #endregion

        #region Construction
        public ShaderManager(IDeviceContext deviceContext,
                             IShaderDescriptionBuilder shaderDescriptionBuilder,
                             IShaderTextConstructor shaderTextConstructor,
                             IShaderCompiler shaderCompiler, 
                             IShaderFragmentSequenceGenerator shaderFragmentSequenceGenerator,
                             IShaderConstantMapper shaderConstantMapper,
                             IShaderDiskCache shaderDiskCache,
                             ComputeShaderCompiler computeShaderCompiler,
                             GeometryShaderCompiler geometryShaderCompiler)
        {
            this.deviceContext = deviceContext;
            this.computeShaderCompiler = computeShaderCompiler;
            this.shaderDescriptionBuilder = shaderDescriptionBuilder;
            this.shaderTextConstructor = shaderTextConstructor;
            this.shaderCompiler = shaderCompiler;
            this.shaderFragmentSequenceGenerator = shaderFragmentSequenceGenerator;
            this.shaderConstantMapper = shaderConstantMapper;
            this.shaderDiskCache = shaderDiskCache;

            _geometryShaderCompiler = geometryShaderCompiler;

            // Shaders are created on this device. When the device is disposed, every cached shader
            // is released through FlushShaders.
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
        }
        #endregion

        /// <summary>
        /// Creation / Invalidation Flow:
        /// 1. A generator exists for each type of shader making up the shader manager.
        /// These generators are responsible for generating shader description objects.  A shader description object
        /// is a hash of all the ingredients necessary to create shaders for successful rendering.
        /// 2. The shader manager is requesting a shader, given the current environmental ingredients, i.e.
        /// a job context, drawing pass, drawable object, etc.
        /// 3a. If the shader description hash does not match a known shader hash, than all the necessary ingredients are passed
        /// on to the shader description builder.  The shader description builder returns a shader description with a hash.
        /// 4a. That hash is given to the shader fragment sequence generator, which is then responsible for determining the ingredients
        /// that are necessary to generate a full shader from scratch.  This includes the construction of the shader into a vertex and pixel
        /// shader component.
        /// 5a. That construction is cached and returned to the original caller.
        /// 3b. If the shader description hash matches a known shader hash, then that shader is retrieved from the cache.
        /// 
        /// NOTE: This function, that generates a shader description can implicitly force a data change.
        /// </summary>
        public IGeneratedShaderSequence AcquireGeneratedShaderSequence(IDrawable drawable, IDrawingPass drawingPass,  IProgressState progressState)
        {
            if (drawable == null || drawable.Material == null)
                return null;
            MaterialDescription materialDescription = drawable.Material.GenerateMaterialHash();
            // The material hash and the drawable and pass settings all go into the description, so
            // any change to them produces a different cache key.
            ShaderDescription shaderDescription = this.shaderDescriptionBuilder.BuildShaderDescription(materialDescription, drawable, drawingPass,  progressState);
            int hash = shaderDescription.GetHashCode();

            IGeneratedShaderSequence generatedShader;
            // Both levels are checked because an equal hash code alone does not prove the
            // description is the same.
            if (this.shaderSequences.ContainsKey(hash) && this.shaderSequences[hash].ContainsKey(shaderDescription))
            {
                generatedShader = this.shaderSequences[hash][shaderDescription];
            }
            else if (this.shaderDiskCache.Contains(shaderDescription))
            {
                generatedShader = this.BuildShaderSequenceFromDiskCache(shaderDescription);
            }
            else
            {
                // This is the slow path. It compiles from fragments and writes the result to
                // memory and to disk.
                generatedShader = this.BuildShaderSequenceFromFragments(shaderDescription);
            }

            return generatedShader;
        }

        #region Procedural Shading
        /// <summary>
        /// Acquires a compute shader of a certain type. This is usefull for image-conversion
        /// or image-processing
        /// </summary>
        /// <param name="conversion"></param>
        /// <returns></returns>
        public GeneratedComputeShader AcquireComputeShaderForImageConversion(TextureMappingImageConversion conversion)
        {
            // The conversion's ToString is the key. This dictionary is shared with
            // AcquireLocalResourceComputeShader, so a conversion name equal to a resource name
            // returns that resource's shader.
            string name = conversion.ToString();

            GeneratedComputeShader retVal;
            if (resourceComputeShaders.TryGetValue(name, out retVal))
                return retVal;

            // Now build shader
            retVal = BuildShaderSequenceFromFragments(conversion);

            // A null result from compilation is also stored, and later calls with the same name
            // return that null without compiling again.
            resourceComputeShaders.Add(name, retVal);

            return retVal;
        }

        /// <summary>
        /// Acquire a local resource as compute shader. This one is the access to our resources
        /// </summary>
        /// <param name="shadername">The shadername, e.g. "grain_shader.csh"</param>
        /// <returns></returns>
        public GeneratedComputeShader AcquireLocalResourceComputeShader(string shadername)
        {
            GeneratedComputeShader retVal;
            if (resourceComputeShaders.TryGetValue(shadername, out retVal))
                return retVal;

            retVal = computeShaderCompiler.LoadComputeShaderFromLocalResource(shadername);

            resourceComputeShaders.Add(shadername, retVal);     // caching

            return retVal;
        }

        /// <summary>
        /// Acquires a precompiled geometry shader from storage. If not item found in the cache
        /// it will be loaded from the embeded resources of theis assembly.
        /// </summary>
        /// <param name="shadername">Name of the shader</param>
        /// <returns></returns>
        public GeneratedGeometryShader AcquireLocalResourceGeometryShader(string shadername)
        {
            GeneratedGeometryShader retVal;
            if (_resourceGeometryShaders.TryGetValue(shadername, out retVal))
                return retVal;

            retVal = _geometryShaderCompiler.LoadComputeShaderFromLocalResource(shadername);

            _resourceGeometryShaders.Add(shadername, retVal);     // caching

            return retVal;
        }

        #endregion

        #region Build
        /// <summary>
        /// Builds a shader sequence from the disk cache.  Generally, if the file exists in the disk cache, it's current.
        /// Invalidation is handled at compile time.
        /// </summary>
        /// <param name="shaderDescription"></param>
        /// <returns></returns>
        private IGeneratedShaderSequence BuildShaderSequenceFromDiskCache(ShaderDescription shaderDescription)
        {
            ShaderDiskCacheEntry entry = this.shaderDiskCache.Lookup(shaderDescription);
            // A missing entry yields the shared default sequence. It is not cached in memory, so
            // the next call consults the disk cache again.
            if (entry == null)
                return this.BuildDefaultShaderSequence();
            
            GeneratedShaderSequence shaderSequence = new GeneratedShaderSequence();
            // Each index is one pass: one vertex stream and one pixel stream per pass.
            for (int i=0; i < entry.GetSequenceCount(); i++)
            {
                byte[] vertexByteStream = entry.GetVertexStream(i);
                byte[] pixelByteStream = entry.GetPixelStream(i);
                SharpDX.D3DCompiler.ShaderBytecode vertexbytes = new SharpDX.D3DCompiler.ShaderBytecode(vertexByteStream);
                SharpDX.D3DCompiler.ShaderBytecode pixelbytes = new SharpDX.D3DCompiler.ShaderBytecode(pixelByteStream);
                GeneratedShader comp = this.BuildShaderFromStreams(vertexbytes, pixelbytes);

                if (comp == null)
                    return this.BuildDefaultShaderSequence();

                shaderSequence.AddGeneratedShader(comp);
            }
            shaderSequence.MultiPassBlend = entry.MultiPassBlendType;

            int hashValue = shaderDescription.GetHashCode();
            if (!this.shaderSequences.ContainsKey(hashValue))
                this.shaderSequences.Add(hashValue, new Dictionary<Daldarix.LorbeTra.Drawing.Shader.Base.ShaderDescription, Daldarix.LorbeTra.Drawing.Shader.Manage.GeneratedShaderSequence>());
            // This Add throws if the description is already present. It is reached only after the
            // memory lookup in AcquireGeneratedShaderSequence missed.
            this.shaderSequences[hashValue].Add(shaderDescription, shaderSequence);

            return shaderSequence;
        }

        private IGeneratedShaderSequence BuildShaderSequenceFromFragments(ShaderDescription shaderDescription)
        {
            FragmentSequence fragmentSequence = this.shaderFragmentSequenceGenerator.GenerateFragmentSequence(shaderDescription);
            // The default fallbacks here are neither stored in memory nor on disk, so the same
            // description is regenerated on every call.
            if (fragmentSequence == null)
                return this.BuildDefaultShaderSequence();

            List<ShaderFunctionSequence> functionSequence = fragmentSequence.SplitSequence();
            if (functionSequence == null || functionSequence.Count == 0)
                return this.BuildDefaultShaderSequence();

            GeneratedShaderSequence shaderSequence = new GeneratedShaderSequence();
            foreach (ShaderFunctionSequence function in functionSequence)
            {
                // A function already compiled for another description is reused, so the same
                // shader can sit in several sequences.
                if (this.shaders.ContainsKey(function))
                {
                    IGeneratedShader comp = this.shaders[function];
                    shaderSequence.AddGeneratedShader(comp);
                }
                else
                {
                    IGeneratedShader comp = this.BuildShaderFromFunctionSequence(function);
                    if (comp == null)
                    {
                        ConsoleOutput.Error("Failed to construct shader. Compilation failure. Yielding Default Shader.");
                        // The default shader is cached under this function, so a failing function
                        // is not recompiled on later requests.
                        comp = this.BuildDefaultShader();
                    }

                    this.shaders.Add(function, comp);
                    shaderSequence.AddGeneratedShader(comp);
                }
            }
            shaderSequence.MultiPassBlend = fragmentSequence.MultiPassBlend;

            int hashValue = shaderDescription.GetHashCode();
            if (!this.shaderSequences.ContainsKey(hashValue))
                this.shaderSequences.Add(hashValue, new Dictionary<Daldarix.LorbeTra.Drawing.Shader.Base.ShaderDescription, Daldarix.LorbeTra.Drawing.Shader.Manage.GeneratedShaderSequence>());
            this.shaderSequences[hashValue].Add(shaderDescription, shaderSequence);

            // This runs after the memory insert. If a pass fell back to the default shader, the
            // default's bytecode is written to disk for that pass.
            this.StoreGeneratedShaderSequenceToDiskCache(shaderDescription, shaderSequence);

            return shaderSequence;
        }

        /// <summary>
        /// Builds a sequence of generated shader with computing facilites
        /// </summary>
        /// <param name="conversion"></param>
        /// <returns></returns>
        private GeneratedComputeShader BuildShaderSequenceFromFragments(TextureMappingImageConversion conversion)
        {
            FragmentSequence fragmentSequence = this.shaderFragmentSequenceGenerator.GenerateFragmentSequence(conversion);
            // A compute shader uses only the first function sequence. A null fragment sequence or
            // an empty split throws here instead of returning null.
            List<ShaderFunctionSequence> functionSequence = fragmentSequence.SplitSequence();
            return BuildComputeShaderFromFunctionSequence(functionSequence.First());
        }

        /// <summary>
        /// Store a generated shader sequence to harddrive cache
        /// </summary>
        /// <param name="shaderDescription"></param>
        /// <param name="shaderSequence"></param>
        private void StoreGeneratedShaderSequenceToDiskCache(ShaderDescription shaderDescription, GeneratedShaderSequence shaderSequence)
        {
            ShaderDiskCacheEntry entry = new ShaderDiskCacheEntry();

            entry.ShaderDescription = shaderDescription;
            entry.MultiPassBlendType = shaderSequence.MultiPassBlend;

            foreach (IGeneratedShader generatedShader in shaderSequence.ShaderSequence)
            {
                // One null shader abandons the whole disk entry, so nothing is stored for this
                // description.
                if (generatedShader == null)
                    return;

                entry.VertexByteStreams.Add(generatedShader.VertexByteCode.Data);
                entry.PixelByteStreams.Add(generatedShader.PixelByteCode.Data);
            }

            this.shaderDiskCache.Store(shaderDescription, entry);
        }

        /// <summary>
        /// Takes a list of fragments, and generates a shader.  If something fails in the process, it returns null,
        /// and an default shader needs to be used.
        /// </summary>
        private IGeneratedShader BuildShaderFromFunctionSequence(ShaderFunctionSequence functionSequence)
        {
            string vertexShaderText;
            string pixelShaderText;
            // Shader text is generated against the device context, so the same function sequence
            // can yield different text on different devices.
            bool success = this.shaderTextConstructor.GenerateShader(functionSequence, this.deviceContext, out vertexShaderText, out pixelShaderText);
            if (!success)
                return null;

            SharpDX.D3DCompiler.ShaderBytecode vertexStream;
            SharpDX.D3DCompiler.ShaderBytecode pixelStream;
            success = this.shaderCompiler.CompileShaderText(vertexShaderText, pixelShaderText, out vertexStream, out pixelStream);
            // Null tells the caller to substitute the default shader.
            if (!success)
                return null;

            GeneratedShader retVal = this.BuildShaderFromStreams(vertexStream, pixelStream);
            if (retVal == null)
                return this.BuildDefaultShader();

            // The compiled shader keeps the function sequence it was built from.
            retVal.SelfFunctionSequence = functionSequence;

            return retVal;
        }

        /// <summary>
        /// Builds an generated compute shader from precompiled shader stream and a Shader-Function-List
        /// </summary>
        /// <param name="functionSequence"></param>
        /// <returns></returns>
        private GeneratedComputeShader BuildComputeShaderFromFunctionSequence(ShaderFunctionSequence functionSequence)
        {
            bool ok;
            String shaderText;
            ok = shaderTextConstructor.GenerateComputeShader(functionSequence, deviceContext, out shaderText);
            if (!ok) return null;
            return computeShaderCompiler.CompileShaderText(shaderText);
        }


        /// <summary>
        /// Takes shader vertex and pixel streams and builds a GeneratedShader object with it.  Will return
        /// null if an error occurs.
        /// </summary>
        private GeneratedShader BuildShaderFromStreams(SharpDX.D3DCompiler.ShaderBytecode vertexBytes, SharpDX.D3DCompiler.ShaderBytecode pixelBytes)
        {
            // The constant mapper is handed to each shader so its constants can be bound by name.
            GeneratedShader generatedShader = new GeneratedShader(this.shaderConstantMapper);
            generatedShader.SetupVertexShader(vertexBytes, this.deviceContext);
            generatedShader.SetupPixelShader(pixelBytes, this.deviceContext);
            return generatedShader;
        }

        /// <summary>
        /// Constructs and keeps a default shader built from the default fragment sequence.
        /// </summary>
        private IGeneratedShader BuildDefaultShader()
        {
            // The default shader is built once and shared. If building it returns null, the build
            // is retried on every call.
            if (this.defaultShader != null)
                return this.defaultShader;

            FragmentSequence fragmentSequence = this.shaderFragmentSequenceGenerator.GenerateDefaultFragmentSequence();
            List<ShaderFunctionSequence> functionSequence = fragmentSequence.SplitSequence();
            // Only the first pass of the default fragment sequence is used.
            this.defaultShader = this.BuildShaderFromFunctionSequence(functionSequence[0]);
            return this.defaultShader;
        }

        /// <summary>
        /// Constructs and keeps a default sequence holding the default shader.
        /// </summary>
        private IGeneratedShaderSequence BuildDefaultShaderSequence()
        {
            if (this.defaultSequence != null)
                return this.defaultSequence;

            this.defaultSequence = new GeneratedShaderSequence();
            // The default sequence always has exactly one pass.
            this.defaultSequence.AddGeneratedShader(this.BuildDefaultShader());
            return this.defaultSequence;
        }
        #endregion


        #region Teardown
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (_disposed)
                return;

            if (disposing)
            {
                // Only shaders reachable through cached sequences and the default shader are
                // disposed here.
                foreach (Dictionary<ShaderDescription, GeneratedShaderSequence> subshader in this.shaderSequences.Values)
                {
                    foreach (IGeneratedShaderSequence shaderSequence in subshader.Values)
                    {
                        foreach (IGeneratedShader shader in shaderSequence.ShaderSequence)
                            shader.Dispose();
                    }
                    subshader.Clear();
                }

                if (this.defaultShader != null)
                {
                    this.defaultShader.Dispose();
                    this.defaultShader = null;
                }

                // This is cleared so a later build does not hand out a sequence holding the
                // disposed default shader.
                this.defaultSequence = null;

                this.shaderSequences.Clear();
            }
            _disposed = true;
        }

        private void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
        {
            // After the flush, the next acquire rebuilds sequences from the disk cache, which the
            // flush leaves untouched.
            this.FlushShaders();
        }

        /// <summary>
        /// This releases all in-memory vertex and pixel shaders. Sequences are disposed first, then
        /// the maps are cleared.
        /// </summary>
        public void FlushShaders()
        {
            foreach (Dictionary<ShaderDescription, GeneratedShaderSequence> subshader in this.shaderSequences.Values)
            {
                foreach (IGeneratedShaderSequence shaderSequence in subshader.Values)
                {
                    foreach (IGeneratedShader shader in shaderSequence.ShaderSequence)
                        shader.Dispose();
                }
                subshader.Clear();
            }

            if (this.defaultShader != null)
            {
                this.defaultShader.Dispose();
                this.defaultShader = null;
            }

            // This is nulled so BuildDefaultShaderSequence wraps a freshly built default shader
            // instead of the disposed one.
            this.defaultSequence = null;

            this.shaderSequences.Clear();
            // Without this clear, the function-level cache would return shaders that were disposed
            // above.
            this.shaders.Clear();
            this.resourceComputeShaders.Clear();
            this._resourceGeometryShaders.Clear();
        }
        #endregion
    }
}
