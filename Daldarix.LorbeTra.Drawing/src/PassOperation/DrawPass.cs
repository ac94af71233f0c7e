/*
 * Records one drawing pass on a Direct3D 11 device through the pass's draw state manager, then
 * runs any compute executors. The per-pass entry point sets the fill mode and depth function,
 * opens the render target and walks each sorted sub-list. For each drawable it builds world, cull
 * and blend state and draws shader index 0 with a LessEqual depth test. It then draws any further
 * shaders in the drawable's sequence with blending on and an Equal depth test, so they only touch
 * pixels the first shader already wrote. The state manager is shared by every step: values set by
 * an earlier step stay in force until a later step overwrites them, so the order of assignments
 * matters.
 */
using System;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Base;

namespace Daldarix.LorbeTra.Drawing.PassOperation
{
    /// <summary>
    /// This is a helper class to encapsulate draw pass logic.
    /// </summary>
    public class DrawPass : IDrawPass
    {
        /// <summary>
        /// Draw the list in the specified pass.
        /// </summary>
        /// <param name="pass">The pass context.</param>
        /// <param name="flusher">The draw list synchronous flush control.</param>
        /// <param name="progressState">Used to indicate looping progress.</param>
        public void DrawDrawingPass(IDrawingPass pass, SyncFlushWrapper flusher, IProgressState progressState)
        {
            // A negative determinant means the view matrix mirrors space, for example a scale of
            // (-1, 1, 1) gives -1. Mirroring reverses the on-screen winding of every triangle, so
            // SetupDrawingDrawable must swap its cull faces for this pass.
            bool flipculling = pass.DrawingCamera.ViewMatrix.CalculateDeterminant() < 0;

            // Change the fill mode if wireframe has been chosen
            if (pass.DrawingPassType == DrawingPassTypes.World &&
                pass.FrameContext.DrawingSettings.ForceWireframe)
            {
                // World passes with forced wireframe draw everything as lines; every other pass
                // resets to solid, so a wireframe setting never carries over from an earlier pass.
                // DrawDrawable can still switch single drawables to wireframe and restores this
                // value afterwards.
                pass.DrawStateManager.FillMode = SharpDX.Direct3D11.FillMode.Wireframe;
            }
            else
            {
                pass.DrawStateManager.FillMode = SharpDX.Direct3D11.FillMode.Solid;
            }

            // If the target cannot be opened, the pass ends here: no sub-list is drawn, EndWorld
            // is not called and the compute executors do not run.
            if (!pass.DrawingTarget.StartWorld())
            {
                Daldarix.Common.Base.Diagnostics.ConsoleOutput.Error("Failed to setup the render target for this drawing pass. Aborting pass.");
                return;
            }

            // This is only the starting depth function: DrawDrawableSubList sets LessEqual or
            // Equal before every draw, and a drawable with ControlDepthTest can replace it for
            // shader index 0.
            pass.DrawStateManager.ZBufferFunction = pass.DrawingState.ZBufferFunction;

            // Note: The SortedLists has different contents depending on pass.DrawingPassType!
            foreach (IDrawableSubList drawableSubList in pass.DrawList.SortedLists)
            {
                // Sub-lists are drawn in the order SortedLists yields them. Each one may clear
                // depth and switch the camera between 2D and 3D, so that order decides what draws
                // over what.
                DrawDrawableSubList(pass, drawableSubList, flusher, flipculling, progressState);
            }

            // Closes the world target before the compute executors run.
            pass.DrawingTarget.EndWorld();

            // This always needs to be the last step.
            if (pass.DrawList.ComputeExecutors != null)
            {
                foreach (IComputeExecutor computeExecutor in pass.DrawList.ComputeExecutors)
                {
                    // Each executor gets the pass plus the frame's device and adapter contexts,
                    // and runs after all drawing for this pass has been recorded.
                    computeExecutor.Execute(pass, pass.FrameContext.DeviceContext, pass.FrameContext.DeviceAdapterContext);
                }

                // ClearState puts the Direct3D 11 immediate context back to its defaults. After
                // that the state manager's cached values no longer match the device, so marking
                // everything dirty makes the next apply send all state again.
                pass.ImmediateContext.ClearState();
                pass.DrawStateManager.SetAllDirty();
            }
        }

        /// <summary>
        /// Draw a particular drawable sub-list.
        /// </summary>
        /// <param name="pass">The pass context.</param>
        /// <param name="drawableSubList">The drawable sub-list.</param>
        /// <param name="flusher">The draw list synchronous flush control.</param>
        /// <param name="flipculling">Indicates whether we need to flip our world culling.</param>
        /// <param name="progressState">Used to indicate looping progress.</param>
        private static void DrawDrawableSubList(IDrawingPass pass, IDrawableSubList drawableSubList, SyncFlushWrapper flusher, bool flipculling, IProgressState progressState)
        {
            // Empty sub-lists are skipped completely, so they neither clear depth nor change the
            // camera mode.
            if (drawableSubList.DrawableCount > 0)
            {
                if (drawableSubList.SubListCategory.ScreenSpaceDrawing)
                {
                    // Screen-space sub-lists are left out of picking, picking-position and
                    // shadow-map passes, so only world geometry reaches those targets.
                    if (pass.DrawingPassType == DrawingPassTypes.Picking ||
                        pass.DrawingPassType == DrawingPassTypes.PickingPosition ||
                        pass.DrawingPassType == DrawingPassTypes.ShadowMap)
                    {
                        return;
                    }
                }

                // If we clear the depth before rendering, do it.
                if (drawableSubList.SubListCategory.ClearDepthBeforeDrawing)
                {
                    // The clear happens before the camera switch and before any drawable in this
                    // sub-list. Everything in it therefore tests only against its own depth, not
                    // against earlier sub-lists.
                    pass.DrawingTarget.ClearDepthOnly();
                }

                if (drawableSubList.SubListCategory.ScreenSpaceDrawing)
                {
                    // Screen-space sub-lists use the 2D camera mode, passing the category's
                    // no-shift flag; all others reset the camera to 3D mode, since the previous
                    // sub-list may have left it in 2D.
                    pass.DrawingCamera.Set2DMode(drawableSubList.SubListCategory.PreventScreenSpaceShifting);
                }
                else
                {
                    pass.DrawingCamera.Set3DMode();
                }

                // Each entry can hold several drawables; they are drawn one by one in list order.
                foreach (IDrawableSubListEntry drawableListEntity in drawableSubList.DrawableList)
                {
                    foreach (IDrawable drawable in drawableListEntity.Drawables)
                    {
                        // It is possible that our drawable is at the end of the list
                        // and has no shader sequence assigned to it but possibly really needed.
                        // We ignore this entirely as it means we have not been able to
                        // construct a shader sequence appropriate for this object.
                        // When this happens the constructor should have logged an
                        // appropriate error to diagnose the issue.
                        if (drawable.GeneratedShaderSequence != null)
                        {
                            // Test.
                            if (drawableSubList.SubListCategory.DisableDepthTest)
                            {
                                // The sub-list decides depth testing first. SetupDrawingDrawable,
                                // called next, can only turn it off further for a drawable whose
                                // own EnableDepthTest is false. It never turns it back on.
                                pass.DrawStateManager.ZBufferEnable = false;
                            }
                            else
                            {
                                pass.DrawStateManager.ZBufferEnable = true;
                            }

                            // This must run before the blend and depth assignments that follow,
                            // because it sets the world matrix, cull mode and the drawable's own
                            // color blend factors that DrawDrawable builds on.
                            SetupDrawingDrawable(pass, drawable, flipculling);

                            // Blending for the first shader needs both the sub-list category and
                            // the pass to allow it; a pass with AllowTransparency false draws
                            // every first shader opaque.
                            pass.DrawStateManager.AlphaBlendEnable =
                              drawableSubList.SubListCategory.EnableAlphaBlending && pass.DrawingState.AllowTransparency;

                            // LessEqual rather than Less lets geometry drawn twice at the same
                            // depth still pass.
                            pass.DrawStateManager.ZBufferFunction =
                                SharpDX.Direct3D11.Comparison.LessEqual;

                            DrawDrawable(pass, drawable, 0, progressState);

                            // Further shaders in the sequence layer on top of the first. They need
                            // blending and an Equal depth test so they shade only the surface the
                            // first shader left in the depth buffer.
                            if (drawable.GeneratedShaderSequence.ShaderCount > 1)
                            {
                                pass.DrawStateManager.AlphaBlendEnable = true;

                                pass.DrawStateManager.ZBufferFunction =
                                       SharpDX.Direct3D11.Comparison.Equal;

                                for (int shaderIndex = 1; shaderIndex < drawable.GeneratedShaderSequence.ShaderCount; shaderIndex++)
                                {
                                    DrawDrawable(pass, drawable, shaderIndex, progressState);
                                    // The flush is requested after every extra shader index, but
                                    // not after index 0.
                                    flusher.SyncFlush();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the pass to draw the drawable.
        /// </summary>
        /// <param name="pass">The pass context.</param>
        /// <param name="drawable">The drawable to be drawn.</param>
        /// <param name="flipculling">Indicates whether we need to flip our world culling.</param>
        private static void SetupDrawingDrawable(IDrawingPass pass, IDrawable drawable, bool flipculling)
        {
            // Billboards keep the d component of their own world matrix and take a, b and c from
            // the camera matrix. The drawable's own a, b and c values are discarded and the object
            // turns with the camera.
            if (drawable.DrawState.Billboard)
            {
                Matrix34 worldMatrixCopy = Matrix34.Identity;

                worldMatrixCopy.d = drawable.WorldMatrix.d;
                worldMatrixCopy.a = pass.DrawingCamera.ViewFrustum.CameraMatrix.a;
                worldMatrixCopy.b = pass.DrawingCamera.ViewFrustum.CameraMatrix.b;
                worldMatrixCopy.c = pass.DrawingCamera.ViewFrustum.CameraMatrix.c;

                // Overwrite the world matrix with our one.
                pass.DrawingState.WorldMatrix = worldMatrixCopy;
            }
            else
            {
                // Non-billboards use their world matrix as given; shader constants uploaded later
                // read it from the drawing state.
                pass.DrawingState.WorldMatrix = drawable.WorldMatrix;
            }

            // This only turns depth testing off. Enabling is decided beforehand by the sub-list
            // category, so a drawable cannot re-enable a test its category disabled.
            if (!drawable.DrawState.EnableDepthTest)
            {
                pass.DrawStateManager.ZBufferEnable = false;
            }

            #region Visibility
            if (flipculling)
            {
                // In a mirrored view the faces are swapped by hand: Clockwise culls Front and
                // CounterClockwise culls Back. Any other mode leaves the cull mode as the previous
                // drawable set it.
                if (drawable.DrawState.VisibilityMode == Visibility.All)
                {
                    pass.DrawStateManager.CullMode = SharpDX.Direct3D11.CullMode.None;
                }
                else if (drawable.DrawState.VisibilityMode == Visibility.Clockwise)
                {
                    pass.DrawStateManager.CullMode = SharpDX.Direct3D11.CullMode.Front;
                }
                else if (drawable.DrawState.VisibilityMode == Visibility.CounterClockwise)
                {
                    pass.DrawStateManager.CullMode = SharpDX.Direct3D11.CullMode.Back;
                }
            }
            else
            {
                // Without mirroring, the drawable's visibility mode is converted directly to a
                // Direct3D cull mode.
                pass.DrawStateManager.CullMode = drawable.DrawState.VisibilityMode.ToSharpDX();
            }

            // These color blend factors are the drawable's defaults. DrawDrawable may replace them
            // with the pass overrides or with fixed multi-pass factors.
            pass.DrawStateManager.BlendFactorColor = drawable.DrawState.BlendColor.ToInt();

            pass.DrawStateManager.SourceBlend =
                drawable.DrawState.SourceBlend.ToSharpDX();
            pass.DrawStateManager.DestinationBlend =
                drawable.DrawState.DestinationBlend.ToSharpDX();
            pass.DrawStateManager.BlendOperation =
                drawable.DrawState.BlendOperation.ToSharpDX();
            #endregion
        }

        /// <summary>
        /// Draw a drawable.
        /// </summary>
        /// <param name="pass">The pass context.</param>
        /// <param name="drawable">The drawable to be drawn.</param>
        /// <param name="passindex">The pass index.</param>
        /// <param name="progressState">Used to indicate looping progress.</param>
        private static void DrawDrawable(IDrawingPass pass, IDrawable drawable, int passindex, IProgressState progressState)
        {
            IGeneratedShaderSequence shaderSequence =
                drawable.GeneratedShaderSequence;

            // An index outside the sequence does nothing: no state is changed and nothing is
            // drawn.
            if (passindex >= 0 && passindex < shaderSequence.ShaderCount)
            {
                #region Alpha and Depth setup
                pass.DrawStateManager.ZBufferWriteEnable = drawable.DrawState.EnableDepthWrite;

                // Separate alpha blending is always on here, so the alpha factors set just below
                // always apply apart from the color factors.
                pass.DrawStateManager.SeparateAlphaBlendEnable = true;
                #region Alpha blend function.
                pass.DrawStateManager.AlphaSourceBlend =
                    drawable.DrawState.AlphaSourceBlend.ToSharpDX();
                pass.DrawStateManager.AlphaDestinationBlend =
                    drawable.DrawState.AlphaDestinationBlend.ToSharpDX();
                pass.DrawStateManager.AlphaBlendOperation =
                    drawable.DrawState.AlphaBlendOperation.ToSharpDX();
                #endregion
                #region Alpha test
                // A forced alpha test takes precedence over the drawable's own setting. It keeps
                // pixels whose alpha is greater than the fixed threshold below.
                if (pass.DrawingState.ForceAlphaTest)
                {
                    pass.DrawStateManager.AlphaTestEnable = true;
                    pass.DrawStateManager.AlphaTestFunction = SharpDX.Direct3D11.Comparison.Greater;
                    pass.DrawStateManager.AlphaTestThreshold =
                        0.01171875f;
                }
                else
                {
                    // When the drawable enables its own test, its function and threshold are used.
                    // Otherwise the test is switched off so a setting from the previous drawable
                    // does not remain.
                    if (drawable.DrawState.EnableAlphaTest)
                    {
                        pass.DrawStateManager.AlphaTestEnable = drawable.DrawState.EnableAlphaTest;
                        pass.DrawStateManager.AlphaTestFunction =
                            drawable.DrawState.AlphaTestFunction.ToSharpDX();
                        pass.DrawStateManager.AlphaTestThreshold =
                            drawable.DrawState.AlphaTestThreshold;
                    }
                    else
                    {
                        pass.DrawStateManager.AlphaTestEnable = false;
                    }
                }
                #endregion
                // The overrides replace the color blend set in SetupDrawingDrawable. For shader
                // indices above 0, the multi-pass switch below can still overwrite them.
                if (pass.DrawingState.EnableBlendingOverrides)
                {
                    pass.DrawStateManager.BlendOperation =
                        pass.DrawingState.OverrideBlendOperation;
                    pass.DrawStateManager.SourceBlend =
                        pass.DrawingState.OverrideSourceBlend;
                    pass.DrawStateManager.DestinationBlend =
                        pass.DrawingState.OverrideDestinationBlend;
                }
                #endregion

                SharpDX.Direct3D11.FillMode old =
                    SharpDX.Direct3D11.FillMode.Solid;
                // The current fill mode is saved only when wireframe is actually applied; the
                // restore at the end checks the same two flags, so both steps always happen
                // together.
                if (drawable.DrawState.ForceWireframe && pass.DrawingState.AllowWireframe)
                {
                    old = pass.DrawStateManager.FillMode;

                    pass.DrawStateManager.FillMode =
                      SharpDX.Direct3D11.FillMode.Wireframe;
                }

                // A null entry binds no new vertex or pixel shader and uploads no constants, so
                // whatever shaders were bound before remain in use for this draw.
                IGeneratedShader generatedShader = shaderSequence.ShaderSequence[passindex];
                if (generatedShader != null)
                {
                    pass.ImmediateContext.VertexShader.Set(generatedShader.VertexShader);
                    pass.ImmediateContext.PixelShader.Set(generatedShader.PixelShader);

                    UploadConstantTables(pass, drawable, generatedShader, progressState);
                }
                // The geometry stage is cleared before every draw, so a geometry shader bound for
                // the previous drawable cannot affect this one. The drawable's executor, when
                // present, binds its own.
                pass.ImmediateContext.GeometryShader.Set(null);
                if(drawable.GeometryExecutor != null)
                {
                    drawable.GeometryExecutor.Apply(pass.DeviceContext);
                }

                pass.DrawStateManager.EnableColorWrite = drawable.DrawState.EnableColorWrite;

                pass.DrawStateManager.DepthBias = drawable.DrawState.DepthBias;

                // Shader indices above 0 replace the blend factors with fixed ones chosen by the
                // sequence's blend type. Index 0 keeps the drawable's factors and may only set
                // ground-alpha factors and the depth function.
                if (passindex > 0)
                {
                    // This means that we are dealing with a multi-pass bind.
                    // We must alter the blend pass.
                    switch (shaderSequence.MultiPassBlend)
                    {
                        // Adds the new color to the target, e.g. 0.4 + 0.3 = 0.7. The alpha
                        // factors (Zero, One) keep the target's alpha unchanged.
                        case MultiPassBlendType.Additive:
                            pass.DrawStateManager.SourceBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.DestinationBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;

                            pass.DrawStateManager.AlphaSourceBlend = SharpDX.Direct3D11.BlendOption.Zero;
                            pass.DrawStateManager.AlphaDestinationBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
                            break;

                        // ReverseSubtract computes target minus source, e.g. 0.7 - 0.2 = 0.5. The
                        // alpha factors are not changed and stay as set for the drawable.
                        case MultiPassBlendType.Subtractive:
                            pass.DrawStateManager.SourceBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.DestinationBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.BlendOperation = SharpDX.Direct3D11.BlendOperation.ReverseSubtract;
                            break;

                        // Source factor Zero and destination factor SourceColor give target times
                        // source, e.g. 0.5 * 0.6 = 0.3, so each extra shader darkens the result.
                        case MultiPassBlendType.Multiplicative:
                            pass.DrawStateManager.SourceBlend = SharpDX.Direct3D11.BlendOption.Zero;
                            pass.DrawStateManager.DestinationBlend = SharpDX.Direct3D11.BlendOption.SourceColor;
                            pass.DrawStateManager.BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
                            break;

                        // Ordinary source-alpha blending for color, with the alpha factors (Zero,
                        // One) keeping the target's alpha unchanged.
                        case MultiPassBlendType.Alpha:

                            pass.DrawStateManager.SourceBlend = SharpDX.Direct3D11.BlendOption.SourceAlpha;
                            pass.DrawStateManager.DestinationBlend = SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
                            pass.DrawStateManager.BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;

                            pass.DrawStateManager.AlphaSourceBlend = SharpDX.Direct3D11.BlendOption.Zero;
                            pass.DrawStateManager.AlphaDestinationBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;

                            break;

                        // The last shader index in the sequence gets the final state and every
                        // earlier one the intermediate state. With ShaderCount 3, index 1 is
                        // intermediate and index 2 is final.
                        case MultiPassBlendType.GroundAlphaAccumulated:
                            if (passindex < shaderSequence.ShaderCount - 1)
                            {
                                SetGroundAlphaAccumulatedDrawState(pass);
                            }
                            else
                            {
                                // Final pass
                                SetGroundAlphaAccumulatedFinalDrawState(pass);
                            }
                            break;

                        // Color becomes target times (1 - source alpha), and alpha adds up: source
                        // alpha plus target alpha.
                        case MultiPassBlendType.TexturedGroundAlpha:
                            pass.DrawStateManager.SourceBlend = SharpDX.Direct3D11.BlendOption.Zero;
                            pass.DrawStateManager.DestinationBlend = SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
                            pass.DrawStateManager.BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;

                            pass.DrawStateManager.AlphaSourceBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.AlphaDestinationBlend = SharpDX.Direct3D11.BlendOption.One;
                            pass.DrawStateManager.AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;

                            pass.DrawStateManager.AlphaBlendEnable = true;
                            pass.DrawStateManager.SeparateAlphaBlendEnable = true;
                            break;

                        // Returning here skips ApplyStateToDevice and both draws, so shader
                        // indices above 0 of a None sequence draw nothing.
                        case MultiPassBlendType.None:
                            // Do nothing.
                            return;

                        default:
                            break;
                    }
                }
                else
                {
                    // Only the first shader lets the drawable choose its own depth function; extra
                    // shaders keep the Equal test that DrawDrawableSubList set.
                    if (drawable.DrawState.ControlDepthTest)
                    {
                        pass.DrawStateManager.ZBufferFunction = drawable.DrawState.DepthFunction.ToSharpDX();
                    }

                    #region Ground Alpha Multi-Pass
                    if (shaderSequence.MultiPassBlend == MultiPassBlendType.GroundAlphaAccumulated)
                    {
                        // A sequence with a single shader is both the first and the last
                        // ground-alpha shader, so it gets the combined state instead of the
                        // first-shader state.
                        if (shaderSequence.ShaderCount == 1)
                        {
                            // Only one draw pass.
                            SetGroundAlphaAccumulatedFirstAndFinalDrawState(pass);
                        }
                        else
                        {
                            // First draw pass
                            SetGroundAlphaAccumulatedFirstDrawState(pass);
                        }
                    }
                    else if (shaderSequence.MultiPassBlend == MultiPassBlendType.TexturedGroundAlpha)
                    {
                        // The first textured ground-alpha shader writes source color times (1 -
                        // source alpha) and ignores the target color.
                        pass.DrawStateManager.SourceBlend = SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
                        pass.DrawStateManager.DestinationBlend = SharpDX.Direct3D11.BlendOption.Zero;
                        pass.DrawStateManager.BlendOperation = SharpDX.Direct3D11.BlendOperation.Add;

                        // Alpha becomes source times (1 - target alpha) plus target times target
                        // alpha. With target alpha 0.25 and source alpha 0.8: 0.8 * 0.75 + 0.25 *
                        // 0.25 = 0.6625.
                        pass.DrawStateManager.AlphaSourceBlend = SharpDX.Direct3D11.BlendOption.InverseDestinationAlpha;
                        pass.DrawStateManager.AlphaDestinationBlend = SharpDX.Direct3D11.BlendOption.DestinationAlpha;
                        pass.DrawStateManager.AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;

                        pass.DrawStateManager.SeparateAlphaBlendEnable = true;
                    }
                    #endregion
                }

                #region Draw this thing
                // Every assignment above only changes the manager's recorded state. This call
                // sends it to the device, so it must come after all of them and before the draw.
                pass.DrawStateManager.ApplyStateToDevice(pass.FrameContext.DeviceContext);
                // The vertex bytecode of the current shader index goes to the mesh draw together
                // with the device context.
                SharpDX.D3DCompiler.ShaderBytecode vertexBytecode = drawable.GeneratedShaderSequence.ShaderSequence[passindex].VertexByteCode;

                // The Direct3D mesh wrapper is fetched again from the mesh asset storage on every
                // call and stored on the drawable. The instance loop below reuses it.
                drawable.DirectXMeshWrapper =
                    pass.FrameContext.DeviceAdapterContext.Get<Drawing.Interfaces.IMeshAssetStorage>().AcquireDirectXMeshWrapper(
                        drawable.MeshWrapper);
                // The base mesh is drawn once even when instancing is present, so a drawable with
                // N instances draws N + 1 times per shader index.
                drawable.DirectXMeshWrapper.Draw(pass.FrameContext.DeviceContext, vertexBytecode);
                #endregion

                // Draw the instancing.
                if (drawable.Instancing != null)
                {
                    foreach (DrawInstanceData instance in drawable.Instancing.Instances)
                    {
                        if (generatedShader != null)
                        {
                            if (instance.HasMatrix)
                            {
                                // The instance's world matrix is multiplied by the full camera
                                // matrix and assigned as "CompositeMatrix" on the instance. It is
                                // assigned before the upload below so that the value is included.
                                Matrix44 composite = Matrix44.Multiply(instance.WorldMatrix, pass.FullCameraMatrix);
                                instance.AssignShaderConstant("CompositeMatrix", composite);
                            }

                            // A new production context is made for each instance, and only the
                            // constants the instance supplies are uploaded, on top of the tables
                            // uploaded for the drawable.
                            IShaderValueProductionContext context = new ShaderValueProductionContext(drawable, pass);
                            generatedShader.UploadProvidedConstants(context, instance);
                        }

                        // An instance can supply its own mesh; otherwise it draws the drawable's
                        // mesh again with the instance's constants.
                        if (instance.OverrideDirectXMeshWrapper != null)
                        {
                            instance.OverrideDirectXMeshWrapper.Draw(pass.FrameContext.DeviceContext, vertexBytecode);
                        }
                        else
                        {
                            drawable.DirectXMeshWrapper.Draw(pass.FrameContext.DeviceContext, vertexBytecode);
                        }
                    }

                }

                if (drawable.DrawState.ForceWireframe && pass.DrawingState.AllowWireframe)
                {
                    // Puts back the fill mode saved before wireframe was applied, so the next
                    // drawable uses the pass's fill mode.
                    pass.DrawStateManager.FillMode = old;
                }
            }
        }

        /// <summary>
        /// Sets the solution to ground alpha draw mode.
        /// </summary>
        /// <param name="pass">The pass control.</param>
        private static void SetGroundAlphaAccumulatedFirstAndFinalDrawState(IDrawingPass pass)
        {
            // Used when a ground-alpha sequence has one shader. Color becomes target times (1 -
            // source alpha); alpha becomes source times (1 - target alpha) plus target times
            // target alpha. These are the same values SetGroundAlphaAccumulatedFirstDrawState
            // sets.
            pass.DrawStateManager.SourceBlend =
                SharpDX.Direct3D11.BlendOption.Zero;
            pass.DrawStateManager.DestinationBlend =
                SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
            pass.DrawStateManager.BlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaSourceBlend =
                SharpDX.Direct3D11.BlendOption.InverseDestinationAlpha;
            pass.DrawStateManager.AlphaDestinationBlend =
                SharpDX.Direct3D11.BlendOption.DestinationAlpha;
            pass.DrawStateManager.AlphaBlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaBlendEnable = true;
            pass.DrawStateManager.SeparateAlphaBlendEnable = true;
        }

        /// <summary>
        /// Sets the solution to ground alpha draw mode.
        /// </summary>
        /// <param name="pass">The pass control.</param>
        private static void SetGroundAlphaAccumulatedDrawState(IDrawingPass pass)
        {
            // Used for ground-alpha shader indices between the first and the last. Color is
            // darkened by source alpha, and alpha adds up as source plus target, e.g. 0.3 + 0.5 =
            // 0.8. These are the same values SetGroundAlphaAccumulatedFinalDrawState sets.
            pass.DrawStateManager.SourceBlend =
                SharpDX.Direct3D11.BlendOption.Zero;
            pass.DrawStateManager.DestinationBlend =
                SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
            pass.DrawStateManager.BlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaSourceBlend =
                SharpDX.Direct3D11.BlendOption.One;
            pass.DrawStateManager.AlphaDestinationBlend =
                SharpDX.Direct3D11.BlendOption.One;
            pass.DrawStateManager.AlphaBlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaBlendEnable = true;
            pass.DrawStateManager.SeparateAlphaBlendEnable = true;
        }

        /// <summary>
        /// Sets the solution to ground alpha draw mode.
        /// </summary>
        /// <param name="pass">The pass control.</param>
        private static void SetGroundAlphaAccumulatedFirstDrawState(IDrawingPass pass)
        {
            // Used for shader index 0 of a ground-alpha sequence with more than one shader. Alpha
            // becomes source times (1 - target alpha) plus target times target alpha, so an empty
            // target (alpha 0) takes the source alpha unchanged.
            pass.DrawStateManager.SourceBlend =
                SharpDX.Direct3D11.BlendOption.Zero;
            pass.DrawStateManager.DestinationBlend =
                SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
            pass.DrawStateManager.BlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaSourceBlend =
                SharpDX.Direct3D11.BlendOption.InverseDestinationAlpha;
            pass.DrawStateManager.AlphaDestinationBlend =
                SharpDX.Direct3D11.BlendOption.DestinationAlpha;
            pass.DrawStateManager.AlphaBlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaBlendEnable = true;
            pass.DrawStateManager.SeparateAlphaBlendEnable = true;
        }

        /// <summary>
        /// Sets the solution to ground alpha draw mode.
        /// </summary>
        /// <param name="pass">The pass control.</param>
        private static void SetGroundAlphaAccumulatedFinalDrawState(IDrawingPass pass)
        {
            // Used for the last shader index of a multi-shader ground-alpha sequence. Color is
            // target times (1 - source alpha), and source and target alpha are added.
            pass.DrawStateManager.SourceBlend =
                SharpDX.Direct3D11.BlendOption.Zero;
            pass.DrawStateManager.DestinationBlend =
                SharpDX.Direct3D11.BlendOption.InverseSourceAlpha;
            pass.DrawStateManager.BlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaSourceBlend =
                SharpDX.Direct3D11.BlendOption.One;
            pass.DrawStateManager.AlphaDestinationBlend =
                SharpDX.Direct3D11.BlendOption.One;
            pass.DrawStateManager.AlphaBlendOperation =
                SharpDX.Direct3D11.BlendOperation.Add;

            pass.DrawStateManager.AlphaBlendEnable = true;
            pass.DrawStateManager.SeparateAlphaBlendEnable = true;
        }

        /// <summary>
        /// A new production context wrapping the drawable and the pass is made for each call, and
        /// the shader uploads its constant tables through it. This happens before the draws in
        /// DrawDrawable, so they read the current world matrix and drawing state.
        /// </summary>
        private static void UploadConstantTables(IDrawingPass pass, IDrawable drawable, IGeneratedShader shader, IProgressState progressState)
        {
            IShaderValueProductionContext context = new ShaderValueProductionContext(drawable, pass);
            shader.UploadConstants(context);
        }

        /// <summary>
        /// Sets up the draw state manager to draw screen text.
        /// </summary>
        /// <param name="pass">The pass context.</param>
        private static void SetupDrawingScreenText(IDrawingPass pass)
        {
            // Sets the camera to 3D mode, turns depth testing and alpha blending off on the device
            // context's state manager and resets the world matrix to identity, so screen text is
            // drawn without depth or blending.
            pass.DrawingCamera.Set3DMode();

            pass.DeviceContext.DrawStateManager.ZBufferEnable = false;
            pass.DeviceContext.DrawStateManager.AlphaBlendEnable = false;
            pass.DrawingState.WorldMatrix = Matrix34.Identity;
        }

    }
}
