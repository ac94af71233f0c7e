/*
 * Collects planar reflection map requests while passes are being built and turns them into drawing
 * passes later in the frame. RequestPlanarReflectionEnvironmentMaps stores the requesting camera
 * and the mirror plane in a PlanarReflectionMapRequest and queues it unless an equal one is
 * already queued. It returns the storage entry's map texture at once, so the caller can bind it
 * before the map is drawn. GenerateSupportPasses later walks the queue and re-acquires each entry
 * from the same storage. For each entry that IsReflectionMapCurrent does not accept, it copies the
 * request into the entry and appends one DrawingPass, then empties the queue. A request must
 * therefore be made before GenerateSupportPasses runs in a frame for its map to be filled in that
 * frame.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Pass;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class PlanarReflectionPassGenerator : IPlanarReflectionPassGenerator
    {
        public bool PlanarReflectionEnabled
        {
            get
            {
                return planarReflectionEnabled;
            }
            set
            {
                planarReflectionEnabled = value;
            }
        }

        public bool AlwaysRenderPlanarReflectionMaps
        {
            get
            {
                return alwaysRenderPlanarReflectionMaps;
            }
            set
            {
                alwaysRenderPlanarReflectionMaps = value;
            }
        }

        public bool BlockPlanarReflectionMapCreation
        {
            get
            {
                return blockPlanarReflectionMapCreation;
            }
            set
            {
                blockPlanarReflectionMapCreation = value;
            }
        }

        private readonly IPassGeneration passGeneration;

        /// <summary>
        /// Shared by the request call and GenerateSupportPasses; both look entries up with the same
        /// source, camera and viewport size values.
        /// </summary>
        private readonly IPlanarReflectionMapStorage planarReflectionMapStorage;

        /// <summary>
        /// Starts on; when off, both the request call and GenerateSupportPasses return null.
        /// </summary>
        private bool planarReflectionEnabled = true;

        /// <summary>
        /// Filled by RequestPlanarReflectionEnvironmentMaps and emptied only at the end of a
        /// GenerateSupportPasses call that gets past its two early returns.
        /// </summary>
        private readonly List<PlanarReflectionMapRequest> requests = new List<PlanarReflectionMapRequest>();

        private bool alwaysRenderPlanarReflectionMaps;

        /// <summary>
        /// Checked only in the request call, so requests that are already queued are still built by
        /// GenerateSupportPasses.
        /// </summary>
        private bool blockPlanarReflectionMapCreation;

        public PlanarReflectionPassGenerator(IPassGeneration passGeneration, IPlanarReflectionMapStorage planarReflectionMapStorage)
        {
            this.passGeneration = passGeneration;
            this.planarReflectionMapStorage = planarReflectionMapStorage;
        }

        /// <summary>
        /// Generate Passes for rendering planar reflections.
        /// </summary>
        /// <returns>Null or PassSequence.</returns>
        public IPassSequence GenerateSupportPasses(BaseFrameContext frame)
        {
            // Returns before the queue is cleared, so requests queued earlier stay queued until a
            // call that gets past both checks.
            if (!planarReflectionEnabled)
            {
                return null;
            }

            if (frame.DeviceContext.IsMemoryControlEnabled(MemoryControlType.ForceDisableReflections))
            {
                return null;
            }

            // With no queued requests the result is an empty sequence, not null.
            IPassSequence passes = new PassSequence();

            for (int i = 0; i < requests.Count; i++)
            {
                var request = requests[i];

                // Uses the same source guid, camera guid and viewport size the request call
                // passed, so this reaches the entry whose texture that call handed out.
                var entry = planarReflectionMapStorage.AcquireEntry(
                    request.SourceGuid,
                    request.CameraIdentifierGuid,
                    request.SourcePickable,
                    request.ViewportSize,
                    frame.DeviceContext);

                if (!IsReflectionMapCurrent(entry, request, frame))
                {
                    // The entry is updated first because BuildPlanarReflectionMap reads the plane,
                    // the camera settings and the view matrix from the entry, not from the
                    // request.
                    MakeReflectionMapCurrent(entry, request, frame);
                    BuildPlanarReflectionMap(entry, frame, passes);
                }
            }

            // Each request is served in one frame only; a map needed again must be requested again
            // during the next pass construction.
            requests.Clear();
            return passes;
        }

        /// <summary>
        /// Check if the environment map is still valid or needs to be generated.
        /// </summary>
        private bool IsReflectionMapCurrent(PlanarReflectionMapEntry entry, PlanarReflectionMapRequest request, BaseFrameContext frame)
        {
            return false;
        }

        /// <summary>
        /// Copies the request into the storage entry, stamps it with the frame's AccumulationFrame
        /// and clears Invalidated.
        /// </summary>
        private static void MakeReflectionMapCurrent(PlanarReflectionMapEntry entry, PlanarReflectionMapRequest request, BaseFrameContext frame)
        {
            entry.Plane = request.Plane;
            entry.AccumulationFrame = frame.AccumulationFrame;
            entry.CameraViewMatrix = request.ViewMatrix;
            entry.CameraType = request.CameraType;
            entry.PerspectiveVFov = request.PerspectiveVFov;
            entry.OrthoHeight = request.OrthoHeight;
            entry.ShiftCenter = request.ShiftCenter;
            entry.ShiftCrop = request.ShiftCrop;
            entry.AspectRatio = request.AspectRatio;
            entry.InstigatingCameraGuid = request.InstigatingCameraGuid;
            entry.Invalidated = false;
        }

        /// <summary>
        /// Generates the drawing passes for one reflection map.
        /// </summary>
        private void BuildPlanarReflectionMap(PlanarReflectionMapEntry entry, BaseFrameContext frame, IPassSequence passes)
        {
            // Each map gets its own pass, which clears colour to transparent black and clears
            // depth before drawing.
            DrawingPass pass = new DrawingPass(frame, passGeneration, Base.DrawingPassTypes.PlanarReflectionMap);

            pass.DrawingTarget.ClearColor = new Color4(0, 0, 0, 0);
            pass.DrawingTarget.EnableClearColor = true;
            pass.DrawingTarget.EnableClearDepth = true;

            // Draw into planar reflection map entry.
            pass.DrawingTarget.SetRenderTarget(entry.PlanarReflectionMap, true);

            // Ignore object as source of reflection.
            if (entry.SourcePickable != null)
            {
                pass.DrawingState.Ignores.Add(entry.SourcePickable);
            }

            // Camera which instigated reflection map generation.
            pass.DrawingState.InstigatingCameraGuid = entry.CameraGuid;

            // Camera from which the reflection is seen.
            pass.DrawingCamera.CameraGuid = entry.SourceGuid;

            // Camera clothing
            pass.DrawingCamera.BlockDistanceRecalculation = false;
            // The frustum shape is taken from the requesting camera's snapshot; only the near and
            // far planes are set to fixed values of 0.001 and 1e6.
            pass.DrawingCamera.ViewFrustum.AspectRatio = entry.AspectRatio;
            pass.DrawingCamera.ViewFrustum.FarPlane = 1e6f;
            pass.DrawingCamera.ViewFrustum.NearPlane = 0.001f;
            pass.DrawingCamera.ViewFrustum.CameraType = entry.CameraType;
            pass.DrawingCamera.ViewFrustum.OrthoHeight = entry.OrthoHeight;
            pass.DrawingCamera.ViewFrustum.PerspectiveVFov = entry.PerspectiveVFov;
            pass.DrawingCamera.ViewFrustum.ShiftCenter = entry.ShiftCenter;
            pass.DrawingCamera.ViewFrustum.ShiftCrop = entry.ShiftCrop;

            // Calculate viewmatrix for the reflection view.
            var viewMatrix = entry.Plane.BuildFlipMatrix();

            // Combines the matrix built from the plane with the requesting camera's view matrix,
            // so the pass renders the mirrored view of that camera.
            viewMatrix = Matrix34.Multiply(viewMatrix, entry.CameraViewMatrix);
            pass.DrawingCamera.ViewFrustum.ViewMatrix = viewMatrix;

            // Apply clip plane.
            pass.DrawingState.AddClippingPlane(entry.Plane.Invert(), true);

            // Build the drawing passes.
            frame.DrawingStrategy.BuildPlanarReflectionPassData(pass, entry.SourceGuid);

            // Passes are appended to the shared sequence in queue order.
            passes.Passes.Add(pass);
        }

        /// <summary>
        /// Make a request for building reflection map for a pickable object..
        /// Works during pass construction, do NOT push the frame resources.
        /// </summary>
        public ITextureUsage RequestPlanarReflectionEnvironmentMaps(Guid sourceGuid, IPickable sourcePickable, Plane plane, IDrawingPass pass)
        {
            // Three gates return null instead of a texture: reflections switched off, reflections
            // disabled by the device's memory control, or map creation blocked. Nothing is queued
            // in these cases.
            if (!planarReflectionEnabled)
            {
                return null;
            }

            if (pass.DeviceContext.IsMemoryControlEnabled(MemoryControlType.ForceDisableReflections))
            {
                return null;
            }

            if (blockPlanarReflectionMapCreation)
            {
                return null;
            }

            // Flip plane if we are looking from the back side.
            if (plane.CalcDistanceFromPlane(pass.DrawingCamera.EyePoint) < 0.0f)
            {
                // After this the eye point is never on the negative side of the stored plane;
                // BuildPlanarReflectionMap later clips with the inverse of this plane.
                plane = plane.Invert();
            }

            var viewportSize = pass.FrameContext.Resolution;

            // Acquired now so that a texture can be returned at once; the map is only drawn later,
            // by GenerateSupportPasses.
            var entry = planarReflectionMapStorage.AcquireEntry(sourceGuid, pass.DrawingCamera.CameraGuid, sourcePickable, pass.FrameContext.Resolution, pass.DeviceContext);

            // Use the data in entry and update
            PlanarReflectionMapRequest request = new PlanarReflectionMapRequest();
            // Records the camera and frustum settings that BuildPlanarReflectionMap later uses to
            // set up the reflection camera.
            request.SourceGuid = sourceGuid;
            request.SourcePickable = sourcePickable;
            request.Plane = plane;
            request.ViewportSize = viewportSize;
            request.CameraIdentifierGuid = pass.DrawingCamera.CameraGuid;
            request.PerspectiveVFov = pass.DrawingCamera.ViewFrustum.PerspectiveVFov;
            request.OrthoHeight = pass.DrawingCamera.ViewFrustum.OrthoHeight;
            request.CameraType = pass.DrawingCamera.ViewFrustum.CameraType;
            request.AspectRatio = pass.DrawingCamera.ViewFrustum.AspectRatio;
            request.ViewMatrix = pass.DrawingCamera.ViewFrustum.ViewMatrix;
            request.ShiftCenter = pass.DrawingCamera.ViewFrustum.ShiftCenter;
            request.ShiftCrop = pass.DrawingCamera.ViewFrustum.ShiftCrop;
            request.InstigatingCameraGuid = pass.DrawingState.InstigatingCameraGuid;

            // Don't request the same map twice.
            bool alreadyRequested = false;
            foreach (PlanarReflectionMapRequest r in requests)
            {
                // A match on source guid, camera guid and viewport size keeps the first request. A
                // later call for the same key with a different plane or view matrix does not
                // change what is drawn this frame.
                if (r.SourceGuid == request.SourceGuid &&
                    r.CameraIdentifierGuid == request.CameraIdentifierGuid &&
                    r.ViewportSize == request.ViewportSize)
                    alreadyRequested = true;
            }
            if (!alreadyRequested)
                requests.Add(request);

            // Returned whether or not this request was added to the queue.
            return entry.PlanarReflectionMap;
        }
    }
}
