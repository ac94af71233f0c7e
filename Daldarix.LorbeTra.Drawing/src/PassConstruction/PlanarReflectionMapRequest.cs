/*
 * Holds a snapshot of one planar reflection request: the reflecting object and its guid, the
 * requesting camera's identity, view matrix and frustum settings, the mirror plane and the
 * viewport size. Duplicate requests are matched on the source guid, camera identifier guid and
 * viewport size.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using System;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    internal class PlanarReflectionMapRequest
    {
        public IPickable SourcePickable;

        public Guid SourceGuid = Guid.Empty;

        public Guid CameraIdentifierGuid = Guid.Empty;

        public Guid InstigatingCameraGuid = Guid.Empty;

        public CameraTypes CameraType;

        public Matrix34 ViewMatrix = Matrix34.Identity;

        public float OrthoHeight = 1.0f;

        public float PerspectiveVFov = 1.0f;

        public float AspectRatio = 1.0f;

        public Float2 ShiftCenter = Float2.Origin;

        public Float2 ShiftCrop = new Float2(1.0f, 1.0f);

        public Plane Plane = new Plane();

        public Int2 ViewportSize = new Int2(-1, -1);
    }
}
