/*
 * Keeps a cache of render-state values (fill, cull, blend, depth and blend factor) as properties.
 * A setter marks its state group dirty only when the value actually changes. ApplyStateToDevice
 * then rebuilds only the dirty groups as Direct3D 11 state objects, binds them to the immediate
 * context and disposes the objects they replace. Callers should set properties first and then call
 * ApplyStateToDevice before drawing. DeviceCreated and DeviceReset reset every property to its
 * default and force a full rebuild on the next apply.
 */
using Daldarix.Common.Interfaces.Framework;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace Daldarix.Common.Graphics.Framework
{
    public class DrawStateManager : IDrawStateManager
    {
        public DrawStateManager()
        {
        }

        /// <summary>
        /// All four dirty flags are set first. The setters flag only real changes, so without this
        /// step defaults that equal the current values would not be rebuilt on a new device. The
        /// defaults are solid fill, no culling, blending off with One/InverseSourceAlpha factors,
        /// and a Less depth test with depth writes on.
        /// </summary>
        public void InitializeStateToDefaults()
        {
            rasterStateDirty = true;
            depthStencilStateDirty = true;
            blendStateDirty = true;
            blendFactorDirty = true;
            FillMode = FillMode.Solid;
            CullMode = CullMode.None;
            AlphaBlendEnable = false;
            SourceBlend = BlendOption.One;
            DestinationBlend = BlendOption.InverseSourceAlpha;
            BlendOperation = BlendOperation.Add;
            AlphaSourceBlend = BlendOption.One;
            AlphaDestinationBlend = BlendOption.InverseSourceAlpha;
            AlphaBlendOperation = BlendOperation.Add;
            AlphaTestEnable = false;
            AlphaTestFunction = Comparison.Less;
            AlphaTestThreshold = 0.015f;
            // With a value of zero, the blend factor built in ApplyStateToDevice has all four
            // components at zero.
            BlendFactorColor = 0;
            SeparateAlphaBlendEnable = true;
            ZBufferEnable = true;
            ZBufferFunction = Comparison.Less;
            ZBufferWriteEnable = true;
            EnableColorWrite = ColorWriteMaskFlags.All;
            DepthBias = 0;
        }

        /// <summary>
        /// Requires deviceContext.Device and ImmediateContext to be set. Groups that are not dirty
        /// are skipped entirely, so repeated calls with no property changes create nothing.
        /// </summary>
        public void ApplyStateToDevice(IDeviceContext deviceContext)
        {
            if (rasterStateDirty)
            {
                // Only CullMode and FillMode come from properties; every other rasterizer field is
                // fixed here. Clockwise triangles count as front-facing, because
                // IsFrontCounterClockwise is false.
                var rasterDesc = new RasterizerStateDescription()
                {
                    CullMode = CullMode,
                    FillMode = FillMode,
                    DepthBias = 0,
                    DepthBiasClamp = 0,
                    IsAntialiasedLineEnabled = true,
                    IsDepthClipEnabled = true,
                    IsFrontCounterClockwise = false,
                    IsMultisampleEnabled = true,
                    IsScissorEnabled = false,
                    SlopeScaledDepthBias = 0
                };

                // The new object is bound before the previous one is disposed. This switches the
                // context away from the old state before the old state is released.
                RasterizerState raster = new RasterizerState(deviceContext.Device, rasterDesc);
                deviceContext.ImmediateContext.Rasterizer.State = raster;
                if (rasterState != null)
                {
                    rasterState.Dispose();
                }
                rasterState = raster;

                // The flag is cleared only after creation and binding succeed. If the constructor
                // throws, the group stays dirty and the next call tries again.
                rasterStateDirty = false;
            }

            if (depthStencilStateDirty)
            {
                // ZBufferWriteEnable chooses between the All and Zero write masks. Stencil testing
                // is off, so the per-face Keep operations have no visible effect.
                var depthDesc = new DepthStencilStateDescription()
                {
                    DepthComparison = ZBufferFunction,
                    DepthWriteMask = ZBufferWriteEnable ? DepthWriteMask.All : DepthWriteMask.Zero,
                    IsDepthEnabled = ZBufferEnable,
                    IsStencilEnabled = false,
                    FrontFace = new DepthStencilOperationDescription
                    {
                        Comparison = ZBufferFunction,
                        FailOperation = StencilOperation.Keep,
                        DepthFailOperation = StencilOperation.Keep,
                        PassOperation = StencilOperation.Keep
                    },
                    BackFace = new DepthStencilOperationDescription
                    {
                        Comparison = ZBufferFunction,
                        FailOperation = StencilOperation.Keep,
                        DepthFailOperation = StencilOperation.Keep,
                        PassOperation = StencilOperation.Keep
                    },
                };

                DepthStencilState depth = new DepthStencilState(deviceContext.Device, depthDesc);
                deviceContext.ImmediateContext.OutputMerger.DepthStencilState = depth;
                if (depthStencilState != null)
                {
                    depthStencilState.Dispose();
                }
                depthStencilState = depth;
                depthStencilStateDirty = false;
            }

            if (blendStateDirty)
            {
                // Only render target 0 is filled from the properties; IndependentBlendEnable lets
                // it carry its own settings.
                var blendDesc = new BlendStateDescription()
                {
                    AlphaToCoverageEnable = false,
                    IndependentBlendEnable = true,
                };

                blendDesc.RenderTarget[0].IsBlendEnabled = AlphaBlendEnable;
                blendDesc.RenderTarget[0].BlendOperation = BlendOperation;
                blendDesc.RenderTarget[0].AlphaBlendOperation = AlphaBlendOperation;
                blendDesc.RenderTarget[0].DestinationBlend = DestinationBlend;
                blendDesc.RenderTarget[0].DestinationAlphaBlend = AlphaDestinationBlend;
                blendDesc.RenderTarget[0].RenderTargetWriteMask = EnableColorWrite;
                blendDesc.RenderTarget[0].SourceBlend = SourceBlend;
                blendDesc.RenderTarget[0].SourceAlphaBlend = AlphaSourceBlend;

                BlendState blend = new BlendState(deviceContext.Device, blendDesc);
                deviceContext.ImmediateContext.OutputMerger.BlendState = blend;
                if (blendState != null)
                {
                    blendState.Dispose();
                }
                blendState = blend;
                blendStateDirty = false;
            }

            // The blend factor is not a state object, so it is set directly on the output merger
            // and nothing needs disposing.
            if (blendFactorDirty)
            {
                deviceContext.ImmediateContext.OutputMerger.BlendFactor = new SharpDX.Color4(BlendFactorColor);
                blendFactorDirty = false;
            }
        }

        /// <summary>
        /// Only stores the device and restores defaults; nothing reaches the GPU until
        /// ApplyStateToDevice runs.
        /// </summary>
        public void DeviceCreated(Device device)
        {
            this.device = device;
            InitializeStateToDefaults();
        }

        /// <summary>
        /// Only drops the device reference; the dirty flags are left as they are.
        /// </summary>
        public void DeviceDestroyed()
        {
            this.device = null;
        }

        public void DeviceReset(Device device)
        {
            this.device = device;
            InitializeStateToDefaults();
        }

        public void DeviceLost()
        {
            this.device = null;
        }

        /// <summary>
        /// Makes the next ApplyStateToDevice recreate and rebind all three state objects and the
        /// blend factor, even if no property has changed.
        /// </summary>
        public void SetAllDirty()
        {
            rasterStateDirty = true;
            depthStencilStateDirty = true;
            blendStateDirty = true;
            blendFactorDirty = true;
        }

        public void SetRasterDirty()
        {
            this.rasterStateDirty = true;
        }

        /// <summary>
        /// Each setter follows the same pattern: compare, store, mark one group dirty. FillMode and
        /// CullMode mark the raster group, the Z properties mark depth-stencil, BlendFactorColor
        /// marks the blend factor, and the other blend options mark the blend group. Setting
        /// CullMode to Back twice therefore triggers a single rebuild.
        /// </summary>
        public FillMode FillMode
        {
            get
            {
                return fillMode;
            }
            set
            {
                if (fillMode != value)
                {
                    this.fillMode = value;
                    rasterStateDirty = true;
                }
            }
        }

        public CullMode CullMode
        {
            get
            {
                return cullMode;
            }
            set
            {
                if (cullMode != value)
                {
                    this.cullMode = value;
                    rasterStateDirty = true;
                }
            }
        }

        public bool AlphaBlendEnable
        {
            get
            {
                return alphaBlendEnable;
            }
            set
            {
                if (alphaBlendEnable != value)
                {
                    this.alphaBlendEnable = value;
                    blendStateDirty = true;
                }
            }
        }

        public BlendOption SourceBlend
        {
            get
            {
                return sourceBlend;
            }
            set
            {
                if (sourceBlend != value)
                {
                    this.sourceBlend = value;
                    blendStateDirty = true;
                }
            }
        }

        public BlendOption DestinationBlend
        {
            get
            {
                return destinationBlend;
            }
            set
            {
                if (destinationBlend != value)
                {
                    this.destinationBlend = value;
                    blendStateDirty = true;
                }
            }
        }

        public BlendOperation BlendOperation
        {
            get
            {
                return blendOperation;
            }
            set
            {
                if (blendOperation != value)
                {
                    this.blendOperation = value;
                    blendStateDirty = true;
                }
            }
        }

        public BlendOption AlphaSourceBlend
        {
            get
            {
                return alphaSourceBlend;
            }
            set
            {
                if (alphaSourceBlend != value)
                {
                    this.alphaSourceBlend = value;
                    blendStateDirty = true;
                }
            }
        }

        public BlendOption AlphaDestinationBlend
        {
            get
            {
                return alphaDestinationBlend;
            }
            set
            {
                if (alphaDestinationBlend != value)
                {
                    this.alphaDestinationBlend = value;
                    blendStateDirty = true;

                }
            }
        }

        public BlendOperation AlphaBlendOperation
        {
            get
            {
                return alphaBlendOperation;
            }
            set
            {
                if (alphaBlendOperation != value)
                {
                    this.alphaBlendOperation = value;
                    blendStateDirty = true;
                }
            }
        }

        /// <summary>
        /// The alpha-test values are only stored. They set no dirty flag and ApplyStateToDevice
        /// does not read them, so they take effect only through code that reads these properties.
        /// </summary>
        public bool AlphaTestEnable
        {
            get
            {
                return alphaTestEnable;
            }
            set
            {
                this.alphaTestEnable = value;
            }
        }

        public Comparison AlphaTestFunction
        {
            get
            {
                return alphaTestFunction;
            }
            set
            {
                this.alphaTestFunction = value;
            }
        }

        public float AlphaTestThreshold
        {
            get
            {
                return alphaTestThreshold;
            }
            set
            {
                this.alphaTestThreshold = value;
            }
        }

        public int BlendFactorColor
        {
            get
            {
                return blendFactorColor;
            }
            set
            {
                if (blendFactorColor != value)
                {
                    blendFactorColor = value;
                    blendFactorDirty = true;
                }
            }
        }

        public bool SeparateAlphaBlendEnable
        {
            get
            {
                return separateAlphaBlendEnable;
            }
            set
            {
                if (separateAlphaBlendEnable != value)
                {
                    this.separateAlphaBlendEnable = value;
                    blendStateDirty = true;
                }
            }
        }

        public bool ZBufferEnable
        {
            get
            {
                return zBufferEnable;
            }
            set
            {
                if (zBufferEnable != value)
                {
                    zBufferEnable = value;
                    depthStencilStateDirty = true;
                }
            }
        }

        public bool ZBufferWriteEnable
        {
            get
            {
                return zBufferWriteEnable;
            }
            set
            {
                if (zBufferWriteEnable != value)
                {
                    zBufferWriteEnable = value;
                    depthStencilStateDirty = true;
                }
            }

        }

        public Comparison ZBufferFunction
        {
            get
            {
                return zBufferFunction;
            }
            set
            {
                if (zBufferFunction != value)
                {
                    zBufferFunction = value;
                    depthStencilStateDirty = true;
                }
            }
        }

        public ColorWriteMaskFlags EnableColorWrite
        {
            get
            {
                return enableColorWrite;
            }
            set
            {
                if (enableColorWrite != value)
                {
                    this.enableColorWrite = value;
                    blendStateDirty = true;
                }
            }
        }

        public int DepthBias
        {
            get
            {
                return depthBias;
            }
            set
            {
                depthBias = value;
            }
        }

        private Device device;
        private FillMode fillMode;
        private CullMode cullMode;
        private bool alphaBlendEnable;
        private BlendOption sourceBlend;
        private BlendOption destinationBlend;
        private BlendOperation blendOperation;
        private BlendOption alphaSourceBlend;
        private BlendOption alphaDestinationBlend;
        private BlendOperation alphaBlendOperation;
        private bool alphaTestEnable;
        private Comparison alphaTestFunction;
        private float alphaTestThreshold;
        private int blendFactorColor;
        private bool separateAlphaBlendEnable;
        private bool zBufferEnable;
        private bool zBufferWriteEnable;
        private Comparison zBufferFunction;
        private ColorWriteMaskFlags enableColorWrite;
        private int depthBias;
        /// <summary>
        /// These are the state objects currently bound by this manager, which owns them. Each one
        /// is disposed when it is replaced.
        /// </summary>
        private RasterizerState rasterState;
        private DepthStencilState depthStencilState;
        private BlendState blendState;

        /// <summary>
        /// The flags start as true, so the first ApplyStateToDevice after construction builds every
        /// group.
        /// </summary>
        private bool rasterStateDirty = true;
        private bool depthStencilStateDirty = true;
        private bool blendStateDirty = true;
        private bool blendFactorDirty = true;
    }
}
