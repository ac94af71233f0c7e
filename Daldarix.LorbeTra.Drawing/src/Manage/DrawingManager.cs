using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    public class DrawingManager : IDrawingManager
    {
        private readonly IDeviceManager deviceManager;
        /// <summary>
        /// When true, every draw and pick entry point returns its empty or default result (false,
        /// null, an empty list, -1, or a default vector) without touching the device.
        /// </summary>
        private bool forceDisableDrawingSystem = false;
        public bool ForceDisableDrawingSystem
        {
            get { return forceDisableDrawingSystem; }
            set { forceDisableDrawingSystem = value; }
        }

        public DrawingManager(IDeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;
        }

        #region Drawing functionality

        public bool DrawFrame(BaseFrameContext frame, IProgressState progressState)
        {
            return DrawFrame(frame, progressState, true);
        }


        public bool DrawFrame(BaseFrameContext frame, IProgressState progressState, bool doPresent)
        {
            if (forceDisableDrawingSystem)
            {
                return false;
            }
            // A zero-sized viewport is rejected before a device context is set up or any passes
            // are generated.
            if (frame.FullViewportSize.Width == 0 || frame.FullViewportSize.Height == 0)
            {
                return false; // nothing to draw
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return false;
            }

            // Do all the pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PassGenerateFrame(frame);

            // now that we have all passes, put all the drawing tasks up for the device manager thread
            return this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                                         {
                                             if (null != passSequence)
                                             {
                                                 adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, doPresent, progressState);
                                             }
                                         });
        }

        public bool DoPrepareGeometryForBaking(BaseFrameContext frame, Guid partGuid, IMeshWrapper partMesh, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return false;
            }
            // Only meshes that have an atlas can be prepared for baking; others are rejected
            // before any device work.
            if (!partMesh.HasMesh() || !partMesh.Mesh.HasAtlas)
            {
                return false;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return false;
            }

            // Do all the pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PassGeneratePreBakingFrame(frame, partGuid, partMesh);

            // now that we have all passes, put all the drawing tasks up for the device manager thread
            return this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        // Baking passes are drawn with doPresent false, so their output never
                        // reaches the screen.
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, false, progressState);
                    }
                });
        }


        public bool DoGeometryBaking(BaseFrameContext frame, Guid partGuid, Matrix34 transform,
            Guid resultGuid, Int2 res,
            LorbeTra.Drawing.PassConstruction.GeometryBakingPassGenerator.BakingTypeEnum bakeType, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return false;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return false;
            }

            // Do all the pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PassGenerateBakingFrame(frame, partGuid, transform, resultGuid, res, bakeType);

            // now that we have all passes, put all the drawing tasks up for the device manager thread
            return this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, false, progressState);
                    }
                });
        }

        public bool DoGeometryBakingVertex(BaseFrameContext frame, IMesh partMesh, Matrix34 transform,
            LorbeTra.Drawing.PassConstruction.GeometryBakingPassGenerator.BakingTypeEnum bakeType, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return false;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return false;
            }

            // Do all the pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PassGenerateVertexBakingFrame(frame, partMesh, transform, bakeType);

            // now that we have all passes, put all the drawing tasks up for the device manager thread
            return this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, false, progressState);
                    }
                });
        }


        /// <summary>
        /// Flushes every device context in turn on the calling thread.
        /// </summary>
        public void FlushAllDevices()
        {
            foreach (IDeviceAdapterContext adapterContext in this.deviceManager.AllDeviceContexts)
            {
                adapterContext.DeviceContext.SynchronizeFlush();
            }
        }


        /// <summary>
        /// This presents even while ForceDisableDrawingSystem is set, since it does not check that
        /// flag.
        /// </summary>
        public void PresentFrame(IDrawControl drawControl)
        {
            // find device context
            IDeviceAdapterContext adapterContext = this.deviceManager.GetDeviceContextForTarget(drawControl);
            if (null == adapterContext)
            {
                return; //nothing to do
            }

            // Find swapchain
            SwapChainEntry swapChain = adapterContext.DrawTargetManager.FindSwapChain(drawControl);
            if (null != swapChain && null != swapChain.SwapChain)
            {
                adapterContext.PostDrawPass.DoPresentation(swapChain, drawControl);
            }
        }

        public BitmapImage DrawFrameIntoBitmapImage(BaseFrameContext frame, bool includeAlpha, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return null;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return null;
            }

            // Create all of the necessary passes
            IPassSequence passSequence = adapterContext.PassGeneration.PassGenerateFrame(frame);

            // find last pass with appropriate draw target
            for (int i = passSequence.Passes.Count - 1; i >= 0; i--)
            {
                if (passSequence.Passes[i].DrawingTarget.TargetType == TargetSurfaces.TargetBackbuffer)
                {
                    passSequence.Passes[i].DrawingTarget.DumpToBitmapImage = true;
                    // When includeAlpha is false, the alpha channel is dropped from the dumped
                    // image.
                    passSequence.Passes[i].DrawingTarget.DropAlphaFromBitmapDump = !includeAlpha;
                    break;
                }
            }

            // call the render pass functions

            this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                    }
                });

            // return BitmapImage
            BitmapImage bitmap = adapterContext.PostDrawPass.AcquireBitmapImage();
            return bitmap;
        }

        public System.IO.MemoryStream DrawFrameIntoMemoryStream(BaseFrameContext frame, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return null;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return null;
            }

            // Create all of the necessary passes
            IPassSequence passSequence = adapterContext.PassGeneration.PassGenerateFrame(frame);

            // find last pass with appropriate draw target
            for (int i = passSequence.Passes.Count - 1; i >= 0; i--)
            {
                if (passSequence.Passes[i].DrawingTarget.TargetType == TargetSurfaces.TargetBackbuffer)
                {
                    passSequence.Passes[i].DrawingTarget.DumpToMemoryStream = true;
                    break;
                }
            }

            // call the render pass functions

            this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                    }
                });

            // return MemoryStream
            System.IO.MemoryStream memorystream = adapterContext.PostDrawPass.AcquireMemoryStream();
            return memorystream;
        }

        public System.IO.MemoryStream DrawFrameIntoHDRMemoryStream(BaseFrameContext frame, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return null;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return null;
            }

            // Create all of the necessary passes
            IPassSequence passSequence = adapterContext.PassGeneration.PassGenerateFrame(frame);

            // find last pass with appropriate draw target
            for (int i = passSequence.Passes.Count - 1; i >= 0; i--)
            {
                if (passSequence.Passes[i].DrawingTarget.TargetType == TargetSurfaces.TargetBackbuffer)
                {
                    passSequence.Passes[i].DrawingTarget.DumpToHDRMemoryStream = true;
                    break;
                }
            }

            // call the render pass functions

            this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                    }
                });

            // return MemoryStream
            System.IO.MemoryStream memorystream = adapterContext.PostDrawPass.AcquireMemoryStream();
            return memorystream;
        }

        public Image DrawFrameIntoDaldarixImage(BaseFrameContext frame, bool includeAlpha, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return null;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return null;
            }

            // Create all of the necessary passes
            IPassSequence passSequence = adapterContext.PassGeneration.PassGenerateFrame(frame);

            // find last pass with appropriate draw target
            for (int i = passSequence.Passes.Count - 1; i >= 0; i--)
            {
                if (passSequence.Passes[i].DrawingTarget.TargetType == TargetSurfaces.TargetBackbuffer)
                {
                    passSequence.Passes[i].DrawingTarget.DumpToImage = true;
                    passSequence.Passes[i].DrawingTarget.DropAlphaFromBitmapDump = !includeAlpha;
                    break;
                }
            }

            // call the render pass functions

            this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                frame.DeviceContext, delegate
                {
                    adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                });

            // return Image
            Image bitmap = adapterContext.PostDrawPass.AcquireDaldarixImage();
            return bitmap;
        }

        public bool RePresentDrawControl(IDrawControl drawControl)
        {
            if (forceDisableDrawingSystem)
            {
                return false;
            }
            IDeviceAdapterContext deviceAdapterContext = this.deviceManager.GetDeviceContextForTarget(drawControl);
            if (null == deviceAdapterContext)
            {
                return false; // nothing to do
            }

            // The delegate sets result; it is read after EnsureDeviceIsAvailableAndInvoke returns,
            // so this relies on that call finishing the delegate before it returns.
            bool result = false;

            // The swap chain lookup and Present calls run inside the device invoke, unlike
            // PresentFrame, which looks up and presents on the calling thread.
            this.deviceManager.EnsureDeviceIsAvailableAndInvoke(
                deviceAdapterContext.DeviceContext, delegate
                {
                    SwapChainEntry swapChainEntry = deviceAdapterContext.DrawTargetManager.FindSwapChain(drawControl);
                    if (null != swapChainEntry && null != swapChainEntry.SwapChain)
                    {
                        if (swapChainEntry.LastControlPresentedInto != drawControl)
                        {
                            return; // not the correct control
                        }
                        if (swapChainEntry.PresentCount < 1)
                        {
                            return; // nothing to present.
                        }
                        // Two immediate presents followed by one synced present. Nothing is
                        // presented unless this control was the last one presented into this swap
                        // chain and the chain has been presented at least once.
                        swapChainEntry.SwapChain.Present(0, 0);
                        swapChainEntry.SwapChain.Present(0, 0);
                        swapChainEntry.SwapChain.Present(1, 0); // Present with vsync
                        result = true;
                    }
                });


            return result;
        }
        #endregion

        #region Object Picking functionality

        public IPickable PickObject(BaseFrameContext frame, PickTarget pickTarget, Point pixelPosition, System.Collections.Generic.List<IPickable> ignoreNodes, IProgressState progressState)
        {
            return PickObject(frame, pickTarget, pixelPosition, ignoreNodes, true, progressState);
        }

        /// <param name="allowClosestPicked">When false, this function will return the first picked object, even if it is not closest to the camera. When true, it will always return the closest picked object.</param>
        public IPickable PickObject(BaseFrameContext frame, PickTarget pickTarget, Point pixelPosition, System.Collections.Generic.List<IPickable> ignoreNodes, bool allowClosestPicked, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return null;
            }
            if (pickTarget == PickTarget.None)
            {
                return null;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return null;
            }

            // Do all the pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PrePickFrameObject(frame, pixelPosition, pickTarget, ignoreNodes);
            // An empty sequence means there is nothing to render, so the pick returns null without
            // touching the device.
            if (null != passSequence && passSequence.Passes.Count > 0)
            {
                // now that we have all passes, put all the drawing tasks up for the device manager thread
                this.deviceManager.EnsureDeviceIsAvailableAndInvoke(frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                    }
                });

                // When allowClosestPicked is false search the buffer for a hit.
                if (!allowClosestPicked)
                {
                    // Results are read from the first pass, so pass generation must put the
                    // picking pass at index 0.
                    return adapterContext.PickingPassGenerator.ReadPickingObjectResults(passSequence.Passes[0]);
                }

                // When allowClosestPicked is true find the closest pixels color under given x,y coords. 
                else
                {
                    return adapterContext.PickingPassGenerator.ReadPickingObjectResultsClosestPixel(passSequence.Passes[0]);
                }                
            }
            return null;
        }

        public System.Collections.Generic.ICollection<IPickable> PickObjectRange(BaseFrameContext frame, PickTarget pickTarget, 
            Point pixelPositionMin, Point pixelPositionMax, System.Collections.Generic.List<IPickable> ignoreNodes, IProgressState progressState)
        {
            return PickObjectRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, ignoreNodes, false, 1, progressState);
        }
        public System.Collections.Generic.ICollection<IPickable> PickObjectRange(BaseFrameContext frame, PickTarget pickTarget,
            Point pixelPositionMin, Point pixelPositionMax, System.Collections.Generic.List<IPickable> ignoreNodes, int minpixelcount, IProgressState progressState)
        {
            return PickObjectRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, ignoreNodes, false, minpixelcount, progressState);
        }

        public System.Collections.Generic.ICollection<IPickable> PickObjectRangeWithDepthPeeling(BaseFrameContext frame, PickTarget pickTarget, 
            Point pixelPositionMin, Point pixelPositionMax, System.Collections.Generic.List<IPickable> ignoreNodes, IProgressState progressState)
        {
            return PickObjectRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, ignoreNodes, true, 1, progressState);
        }
        public System.Collections.Generic.ICollection<IPickable> PickObjectRangeWithDepthPeeling(BaseFrameContext frame, PickTarget pickTarget,
            Point pixelPositionMin, Point pixelPositionMax, System.Collections.Generic.List<IPickable> ignoreNodes, int minpixelcount, IProgressState progressState)
        {
            return PickObjectRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, ignoreNodes, true, minpixelcount, progressState);
        }

        private System.Collections.Generic.ICollection<IPickable> PickObjectRange(BaseFrameContext frame, 
            Point pixelPositionMin, Point pixelPositionMax, PickTarget pickTarget, 
            System.Collections.Generic.IEnumerable<IPickable> ignoreNodes, bool useDepthPeeling, int minpixelcount, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return new System.Collections.Generic.List<IPickable>();
            }
            // A zero-width box is widened to 2 pixels before min and max are sorted, so a point
            // click still covers an area. An inverted box of nonzero width is left as it is here
            // and only reordered below.
            if ((pixelPositionMax.X == pixelPositionMin.X))
            {
                pixelPositionMax.X = pixelPositionMin.X + 2; // force at least 2 pixel wide box
            }
            if ((pixelPositionMax.Y == pixelPositionMin.Y))
            {
                // This widens from the Y max, not from the Y min as the X case does; the two are
                // equal at this point, so the result is the same.
                pixelPositionMax.Y = pixelPositionMax.Y + 2; // force at least 2 pixel high box
            }
            // make sure max and min values points are in the proper order
            if (pixelPositionMin.X > pixelPositionMax.X)
            {
                double tmp = pixelPositionMax.X;
                pixelPositionMax.X = pixelPositionMin.X;
                pixelPositionMin.X = tmp;
            }
            if (pixelPositionMin.Y > pixelPositionMax.Y)
            {
                double tmp = pixelPositionMax.Y;
                pixelPositionMax.Y = pixelPositionMin.Y;
                pixelPositionMin.Y = tmp;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return new System.Collections.Generic.List<IPickable>();
            }
            // Keep track of total selected
            System.Collections.Generic.List<IPickable> totalSelectedPickables = new System.Collections.Generic.List<IPickable>();

            // Keep all the ignore nodes to pass back into the pick call
            System.Collections.Generic.List<IPickable> newIgnoreNodes = new System.Collections.Generic.List<IPickable>();
            if (null != ignoreNodes)
            {
                newIgnoreNodes.AddRange(ignoreNodes);
            }

            float progressSoFar = 0.5f; // start 50% in already        
            // Each pass re-renders with every object found so far added to the ignore list, so the
            // next layer behind them becomes visible. The loop ends when a pass returns nothing or
            // nothing new, or after one pass when depth peeling is off.
            bool foundNewOnes;
            do
            {
                // Do all the pass generation on this thread
                IPassSequence passSequence = adapterContext.PassGeneration.PrePickFrameObjectRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, newIgnoreNodes);

                // now that we have all passes, put all the drawing tasks up for the device manager thread
                using (progressState.CreateTask(progressSoFar, DrawingResource.DrawingManager_Doing_Area_Selection_Depth_Peeling_ProgressState))
                {
                    this.deviceManager.EnsureDeviceIsAvailableAndInvoke(frame.DeviceContext, delegate
                    {
                        if (null != passSequence)
                        {
                            adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                        }
                    });
                }
                // Each pass moves progress halfway from where it stands to 1.0, so it goes 0.5,
                // 0.75, 0.875 and never reaches 1.0, however many depth peeling passes run.
                progressSoFar = ((1.0f - progressSoFar) * 0.5f) + progressSoFar;

                // we have our list of results
                // continue peeling back depth until, we do not have any new objects
                System.Collections.Generic.List<IPickable> results = adapterContext.PickingPassGenerator.ReadPickingObjectRangeResults(passSequence.Passes[0], pixelPositionMin, pixelPositionMax, minpixelcount);

                if (null == results || results.Count == 0)
                {
                    return totalSelectedPickables;
                }

                foundNewOnes = false;
                // call once on main thread so all results
                // are collected and enumerated once on this thread
                // consumers that need to use Dispatcher.Invoke 
                // can do so inside the iteration
                for (int i = 0; i < results.Count; i++)
                {
                    // Contains is a linear scan, so a large selection costs quadratic time.
                    // Duplicates within one pass are added only once.
                    if (!totalSelectedPickables.Contains(results[i]))
                    {
                        totalSelectedPickables.Add(results[i]);

                        // add to ignore list;
                        newIgnoreNodes.Add(results[i]);

                        // flag we found.
                        foundNewOnes = true;
                    }
                }

                // if we are not using depth peeling, exit loop
                if (!useDepthPeeling)
                {
                    return totalSelectedPickables;
                }
            } while (true == foundNewOnes);

            // collect selected objects
            return totalSelectedPickables;
        }

        public Float3 PickPosition(BaseFrameContext frame, System.Collections.Generic.List<IPickable> ignoreNodes, Point pixelPosition, IProgressState progressState, out bool hitSomething)
        {
            if (forceDisableDrawingSystem)
            {
                hitSomething = false;
                // Origin is returned together with hitSomething false, so callers must check the
                // flag instead of the position.
                return Float3.Origin;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                hitSomething = false;
                return Float3.Origin;
            }

            // Do all the Picking pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PrePickFramePosition(frame, pixelPosition, ignoreNodes);
            // now that we have all passes, put all the drawing tasks up for the device manager thread
            this.deviceManager.EnsureDeviceIsAvailableAndInvoke(frame.DeviceContext, delegate
            {
                if (null != passSequence)
                {
                    adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                }
            });

            // read data back from graphics driver
            return adapterContext.PickingPassGenerator.ReadPickingPositionResults(passSequence.Passes[0], out hitSomething);
        }

        public int PickFace(BaseFrameContext frame, PickTarget pickTarget, Point pixelPosition, IPartInstanceDataModel part, System.Collections.Generic.List<IPickable> ignoreNodes, bool allowClosestPicked, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                // -1 means no face: drawing is disabled, there is no part, the pick target is
                // none, no device is available, or no passes were generated.
                return -1;
            }
            if (null == part)
            {
                return -1;
            }
            if (pickTarget == PickTarget.None)
            {
                return -1;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return -1;
            }

            // Do all the pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PrePickFrameFace(frame, pixelPosition, pickTarget, part, ignoreNodes);
            if (null != passSequence && passSequence.Passes.Count > 0)
            {
                // now that we have all passes, put all the drawing tasks up for the device manager thread
                this.deviceManager.EnsureDeviceIsAvailableAndInvoke(frame.DeviceContext, delegate
                {
                    if (null != passSequence)
                    {
                        adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                    }
                });

                // When allowClosestPicked is false search the buffer for a hit.
                if (!allowClosestPicked)
                {
                    // Face results are read by part, not from a pass object as in object picking.
                    return adapterContext.PickingPassGenerator.ReadPickingFaceResults(part);
                }

                // When allowClosestPicked is true find the closest pixels color under given x,y coords.
                else
                {
                    return adapterContext.PickingPassGenerator.ReadPickingFaceResultsClosestPixel(part);
                }
            }
            return -1;
        }

        public System.Collections.Generic.ICollection<int> PickFaceRange(BaseFrameContext frame, PickTarget pickTarget, IPartInstanceDataModel part,
            Point pixelPositionMin, Point pixelPositionMax, System.Collections.Generic.List<int> ignoreNodes, IProgressState progressState)
        {
            return PickFaceRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, part, ignoreNodes, false, 1, progressState);
        }

        public System.Collections.Generic.ICollection<int> PickFaceCircleRange(BaseFrameContext frame, PickTarget pickTarget, IPartInstanceDataModel part,
            Point pixelPositionMin, Point pixelPositionMax, System.Collections.Generic.List<int> ignoreNodes, IProgressState progressState)
        {
            return PickFaceCircleRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, part, ignoreNodes, false, 1, progressState);
        }

        public System.Collections.Generic.ICollection<int> PickFaceRange(BaseFrameContext frame, PickTarget pickTarget, IPartInstanceDataModel part,
            Point pixelPositionMin, Point pixelPositionMax, System.Collections.Generic.List<int> ignoreNodes, int minpixelcount, IProgressState progressState)
        {
            return PickFaceRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, part, ignoreNodes, false, minpixelcount, progressState);
        }

        private System.Collections.Generic.ICollection<int> PickFaceRange(BaseFrameContext frame, 
            Point pixelPositionMin, Point pixelPositionMax, PickTarget pickTarget, IPartInstanceDataModel part,
            System.Collections.Generic.IEnumerable<int> ignoreNodes, bool useDepthPeeling, int minpixelcount, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return new System.Collections.Generic.List<int>();
            }
            if ((pixelPositionMax.X == pixelPositionMin.X))
            {
                pixelPositionMax.X = pixelPositionMin.X + 2; // force at least 2 pixel wide box
            }
            if ((pixelPositionMax.Y == pixelPositionMin.Y))
            {
                pixelPositionMax.Y = pixelPositionMax.Y + 2; // force at least 2 pixel high box
            }
            // make sure max and min values points are in the proper order
            if (pixelPositionMin.X > pixelPositionMax.X)
            {
                double tmp = pixelPositionMax.X;
                pixelPositionMax.X = pixelPositionMin.X;
                pixelPositionMin.X = tmp;
            }
            if (pixelPositionMin.Y > pixelPositionMax.Y)
            {
                double tmp = pixelPositionMax.Y;
                pixelPositionMax.Y = pixelPositionMin.Y;
                pixelPositionMin.Y = tmp;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return new System.Collections.Generic.List<int>();
            }
            // Keep track of total selected
            System.Collections.Generic.List<int> totalSelectedFaces = new System.Collections.Generic.List<int>();

            // Keep all the ignore nodes to pass back into the pick call
            System.Collections.Generic.List<int> newIgnoreNodes = new System.Collections.Generic.List<int>();
            if (null != ignoreNodes)
            {
                newIgnoreNodes.AddRange(ignoreNodes);
            }

            float progressSoFar = 0.5f; // start 50% in already
            // Each pass re-renders with every face found so far added to the ignore list, so the
            // next layer behind them becomes visible. The loop ends when a pass returns nothing or
            // nothing new, or after one pass when depth peeling is off.
            bool foundNewOnes;
            do
            {
                // Do all the pass generation on this thread
                IPassSequence passSequence = adapterContext.PassGeneration.PrePickFrameFaceRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, part, newIgnoreNodes);

                // now that we have all passes, put all the drawing tasks up for the device manager thread
                using (progressState.CreateTask(progressSoFar, DrawingResource.DrawingManager_Doing_Area_Selection_Depth_Peeling_ProgressState))
                {
                    this.deviceManager.EnsureDeviceIsAvailableAndInvoke(frame.DeviceContext, delegate
                    {
                        if (null != passSequence)
                        {
                            adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                        }
                    });
                }
                // Each pass moves progress halfway from where it stands to 1.0, so it goes 0.5,
                // 0.75, 0.875 and never reaches 1.0, however many depth peeling passes run.
                progressSoFar = ((1.0f - progressSoFar) * 0.5f) + progressSoFar;


                // we have our list of results
                // continue peeling back depth until, we do not have any new objects
                System.Collections.Generic.List<int> results = adapterContext.PickingPassGenerator.ReadPickingFaceRangeResults(passSequence.Passes[0], part,
                pixelPositionMin,
                pixelPositionMax, minpixelcount);

                if (null == results || results.Count == 0)
                {
                    return totalSelectedFaces;
                }

                foundNewOnes = false;
                // call once on main thread so all results
                // are collected and enumerated once on this thread
                // consumers that need to use Dispatcher.Invoke 
                // can do so inside the iteration
                for (int i = 0; i < results.Count; i++)
                {
                    if (!totalSelectedFaces.Contains(results[i]))
                    {
                        totalSelectedFaces.Add(results[i]);

                        // add to ignore list;
                        newIgnoreNodes.Add(results[i]);

                        // flag we found.
                        foundNewOnes = true;
                    }
                }

                // if we are not using depth peeling, exit loop
                if (!useDepthPeeling)
                {
                    return totalSelectedFaces;
                }
            } while (true == foundNewOnes);

            // collect selected Faces
            return totalSelectedFaces;
        }

        private System.Collections.Generic.ICollection<int> PickFaceCircleRange(BaseFrameContext frame,
            Point pixelPositionMin, Point pixelPositionMax, PickTarget pickTarget, IPartInstanceDataModel part,
            System.Collections.Generic.IEnumerable<int> ignoreNodes, bool useDepthPeeling, int minpixelcount, IProgressState progressState)
        {
            if (forceDisableDrawingSystem)
            {
                return new System.Collections.Generic.List<int>();
            }
            if ((pixelPositionMax.X == pixelPositionMin.X))
            {
                pixelPositionMax.X = pixelPositionMin.X + 2; // force at least 2 pixel wide box
            }
            if ((pixelPositionMax.Y == pixelPositionMin.Y))
            {
                pixelPositionMax.Y = pixelPositionMax.Y + 2; // force at least 2 pixel high box
            }
            // make sure max and min values points are in the proper order
            if (pixelPositionMin.X > pixelPositionMax.X)
            {
                double tmp = pixelPositionMax.X;
                pixelPositionMax.X = pixelPositionMin.X;
                pixelPositionMin.X = tmp;
            }
            if (pixelPositionMin.Y > pixelPositionMax.Y)
            {
                double tmp = pixelPositionMax.Y;
                pixelPositionMax.Y = pixelPositionMin.Y;
                pixelPositionMin.Y = tmp;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                return new System.Collections.Generic.List<int>();
            }
            // Keep track of total selected
            System.Collections.Generic.List<int> totalSelectedFaces = new System.Collections.Generic.List<int>();

            // Keep all the ignore nodes to pass back into the pick call
            System.Collections.Generic.List<int> newIgnoreNodes = new System.Collections.Generic.List<int>();
            if (null != ignoreNodes)
            {
                newIgnoreNodes.AddRange(ignoreNodes);
            }

            float progressSoFar = 0.5f; // start 50% in already
            // Each pass re-renders with every face found so far added to the ignore list, so the
            // next layer behind them becomes visible. The loop ends when a pass returns nothing or
            // nothing new, or after one pass when depth peeling is off.
            bool foundNewOnes;
            do
            {
                // Do all the pass generation on this thread
                IPassSequence passSequence = adapterContext.PassGeneration.PrePickFrameFaceCircleRange(frame, pixelPositionMin, pixelPositionMax, pickTarget, part, newIgnoreNodes);

                // now that we have all passes, put all the drawing tasks up for the device manager thread
                using (progressState.CreateTask(progressSoFar, DrawingResource.DrawingManager_Doing_Area_Selection_Depth_Peeling_ProgressState))
                {
                    this.deviceManager.EnsureDeviceIsAvailableAndInvoke(frame.DeviceContext, delegate
                    {
                        if (null != passSequence)
                        {
                            adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                        }
                    });
                }
                // Each pass moves progress halfway from where it stands to 1.0, so it goes 0.5,
                // 0.75, 0.875 and never reaches 1.0, however many depth peeling passes run.
                progressSoFar = ((1.0f - progressSoFar) * 0.5f) + progressSoFar;


                // we have our list of results
                // continue peeling back depth until, we do not have any new objects
                System.Collections.Generic.List<int> results = adapterContext.PickingPassGenerator.ReadPickingFaceRangeResults(passSequence.Passes[0], part,
                pixelPositionMin,
                pixelPositionMax, minpixelcount);

                if (null == results || results.Count == 0)
                {
                    return totalSelectedFaces;
                }

                foundNewOnes = false;
                // call once on main thread so all results
                // are collected and enumerated once on this thread
                // consumers that need to use Dispatcher.Invoke 
                // can do so inside the iteration
                for (int i = 0; i < results.Count; i++)
                {
                    if (!totalSelectedFaces.Contains(results[i]))
                    {
                        totalSelectedFaces.Add(results[i]);

                        // add to ignore list;
                        newIgnoreNodes.Add(results[i]);

                        // flag we found.
                        foundNewOnes = true;
                    }
                }

                // if we are not using depth peeling, exit loop
                if (!useDepthPeeling)
                {
                    return totalSelectedFaces;
                }
            } while (true == foundNewOnes);

            // collect selected Faces
            return totalSelectedFaces;
        }

        public Float3 PickNormal(BaseFrameContext frame, System.Collections.Generic.List<IPickable> ignoreNodes, Point pixelPosition, IProgressState progressState, out bool hitSomething)
        {
            if (forceDisableDrawingSystem)
            {
                hitSomething = false;
                // When nothing can be picked, the Y axis is returned as the default normal and
                // hitSomething is set to false.
                return Float3.YAxis;
            }
            // setup frame context
            IDeviceAdapterContext adapterContext = this.SetupFrameContext(frame);
            if (null == adapterContext)
            {
                hitSomething = false;
                return Float3.YAxis;
            }

            // Do all the Picking pass generation on this thread
            IPassSequence passSequence = adapterContext.PassGeneration.PrePickFrameNormal(frame, pixelPosition, ignoreNodes);
            // now that we have all passes, put all the drawing tasks up for the device manager thread
            this.deviceManager.EnsureDeviceIsAvailableAndInvoke(frame.DeviceContext, delegate
            {
                if (null != passSequence)
                {
                    adapterContext.PassSequenceDrawer.DrawContextPasses(frame, passSequence, true, progressState);
                }
            });

            // read data back from graphics driver
            return adapterContext.PickingPassGenerator.ReadPickingNormalResults(passSequence.Passes[0], out hitSomething);
        }
        #endregion

        #region Passes Setup functions

        /// <summary>
        /// The device context is resolved once per frame from its draw control and cached on the
        /// frame; later calls reuse it. DrawTargetManager is reassigned on every call so the frame
        /// always uses the current adapter's target manager.
        /// </summary>
        private IDeviceAdapterContext SetupFrameContext(BaseFrameContext frame)
        {
            if (null == frame.DeviceAdapterContext)
            {
                IDeviceAdapterContext adapterContext = this.deviceManager.GetDeviceContextForTarget(frame.DrawControl);
                if (null == adapterContext)
                {
                    return null;
                }

                // After this, frame.DeviceAdapterContext is set, so the lines below can read it
                // without a null check.
                frame.SetDeviceContext(adapterContext, adapterContext.DeviceContext);
            }
            frame.DrawTargetManager = frame.DeviceAdapterContext.DrawTargetManager;
            return frame.DeviceAdapterContext;
        }
        #endregion
    }
}
