/*
 * Holds projection parameters, a camera matrix with its inverse view matrix, and six clipping
 * planes used for point, sphere and box containment tests. The first containment test builds the
 * planes. After that, each setter that affects them rebuilds them at once, unless rebuilding is
 * suspended; then the change only marks them dirty, and the rebuild runs when suspension ends.
 * Perspective planes come from the combined view and projection matrix, and orthographic planes
 * from the camera axes. Spherical cameras have no planes, so every containment test passes.
 * CalculateRay maps screen coordinates to world rays, and Project maps world points back through
 * view and projection.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// Camera frustum holding the terms of the projection, the camera and view matrices and the cached clipping planes.
	/// </summary>
	[Serializable]
	public class Frustum
	{
		private CameraTypes cameraType;

		// for orthographic projection
		private float orthoHeight = 1.0f;

		// for perspective projection
		private float perspectiveVFov = 0;	//	radians, bigger magnitudes yield a wider angle
		private float nearPlane = -1.0f;
		private float farPlane = 1.0f;
		private float aspectRatio = 1.0f;
		private float projectionSkew = 0;
		private Float2 projectionOffset = Float2.Origin;	//	shift the plane of projection

		private Matrix34 cameraMatrix = Matrix34.Identity;
		private Matrix34 viewMatrix = Matrix34.Identity;

		//  off-axis frustum (we may have non-standard camera orientations when using multiple fronts, thus we need perspective matrix shift)
		private Float2 shiftCenter = Float2.Origin;
		/// <summary>
		/// Screen coordinates are scaled by this after shiftCenter is subtracted. Together with a
		/// zero shiftCenter, the value (1,1) means no shift, which RequiresShiftOffsetMatrix checks
		/// for.
		/// </summary>
		private Float2 shiftCrop = new Float2(1.0f, 1.0f);

		
		/// <summary>
		/// While this is true, RebuildPlanes only sets planesDirty. The SuspendRebuildPlanes setter
		/// runs the pending rebuild when the flag goes back to false.
		/// </summary>
		private bool suspendRebuildPlanes = false;
		private bool planesDirty = false;
		/// <summary>
		/// Stays null until the first containment test and is set to null again for spherical
		/// cameras. Setters rebuild only while it is non-null.
		/// </summary>
		private Plane[] planes;

		public bool SuspendRebuildPlanes
		{
			set
			{
				// Only an actual change acts, so setting false twice triggers at most one rebuild.
				if (value != suspendRebuildPlanes)
				{
					suspendRebuildPlanes = value;
					if (!value && planesDirty)
						RebuildPlanes();
				}
			}
		}

		public Types.CameraTypes CameraType
		{
			get { return cameraType; }
			set
			{
				cameraType = value;
				if (planes != null) RebuildPlanes();
			}
		}

		/// <summary>
		/// in radians
		/// </summary>
		public float PerspectiveVFov
		{
			get
			{
				return perspectiveVFov;
			}
			set
			{
				perspectiveVFov = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public float OrthoHeight
		{
			get
			{
				return orthoHeight;
			}
			set
			{
				orthoHeight = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public float NearPlane
		{
			get
			{
				return nearPlane;
			}
			set
			{
				nearPlane = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public float FarPlane
		{
			get
			{
				return farPlane;
			}
			set
			{
				farPlane = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public float AspectRatio
		{
			get
			{
				return aspectRatio;
			}
			set
			{
				aspectRatio = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public Matrix34 CameraMatrix
		{
			get { return cameraMatrix; }
			set {
				cameraMatrix = value;
				// Both setters keep the two matrices inverse to each other, so assigning either
				// one updates the other before the planes are rebuilt.
				viewMatrix = cameraMatrix.Invert();
				if (planes != null) RebuildPlanes();
			}
		}

		public Matrix34 ViewMatrix
		{
			get { return viewMatrix; }
			set {
				viewMatrix = value;
				cameraMatrix = viewMatrix.Invert();
				if (planes != null) RebuildPlanes();
			}
		}

		public Matrix44 ProjectionMatrix {
			get {
				switch (cameraType)
				{
				case CameraTypes.Ortho:
					return Matrix44.OrthoProjection( orthoHeight, aspectRatio, nearPlane, farPlane );
				case CameraTypes.Perspective:
					// The negated comparison also catches NaN, so a zero, negative or NaN field of
					// view yields the identity matrix.
					if (!(perspectiveVFov > 0))
						return Matrix44.Identity;
					return Matrix44.PerspectiveFov( perspectiveVFov, aspectRatio, nearPlane, farPlane, projectionOffset.X / aspectRatio, projectionOffset.Y, projectionSkew / aspectRatio );
				default:
					return Matrix44.Identity;
				}
			}
		}

		public Matrix44 ProjectionMatrixWithShift
		{
			get
			{
				if (RequiresShiftOffsetMatrix)
				{
					Matrix44 projShift = ShiftOffsetMatrix;
					return Matrix44.Multiply( ProjectionMatrix, projShift );
				}
				return ProjectionMatrix;
			}
		}

		public Matrix44 ShiftOffsetMatrix
		{
			get
			{
				Float2 crop = new Float2( ShiftCrop.X, ShiftCrop.Y );
				return Matrix44.GetPostProjectionShiftOffsetMatrix( ShiftCenter, crop );
			}
		}

		public bool RequiresShiftOffsetMatrix
		{
			get
			{
				return (ShiftCenter != Float2.Origin || ShiftCrop.X != 1.0f || ShiftCrop.Y != 1.0f);
			}

		}

		public Float3 OriginPoint { get { return cameraMatrix.d; } }

		public Float2 ShiftCenter
		{
			get
			{
				return shiftCenter;
			}

			set
			{
				shiftCenter = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public Float2 ShiftCrop
		{
			get
			{
				return shiftCrop;
			}

			set
			{
				shiftCrop = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public float ProjectionSkew
		{
			get
			{
				return projectionSkew;
			}

			set
			{
				projectionSkew = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public Float2 ProjectionOffset
		{
			get
			{
				return projectionOffset;
			}

			set
			{
				projectionOffset = value;
				if (planes != null) RebuildPlanes();
			}
		}

		public bool IsPointInside( Float3 point )
		{
			if (planes == null)
				RebuildPlanes();

			// This is still null only for spherical cameras, which have no planes, so every point
			// counts as inside.
			if (planes == null)
				return true;

			for (int i = 0; i < 6; i++)
			{
				if (planes[ i ].CalcDistanceFromPlane( point ) < 0) return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false if any part of the sphere is outside of the frustum.
		/// </summary>
		public bool IsSphereInside( Float3 point, float radius )
		{
			if (planes == null)
				RebuildPlanes();

			if (planes == null)
				return true;

			for (int i = 0; i < 6; i++)
			{
				// A center up to one radius outside a plane still passes, so a sphere is rejected
				// only when it lies wholly outside some plane. For example, distance -2 with
				// radius 3 passes.
				if (planes[ i ].CalcDistanceFromPlane( point ) < -radius) return false;
			}
			return true;
		}

		public bool IsAxisAlignedBoundingBoxInside( AxisAlignedBoundingBox aabb )
		{
			if (planes == null)
				RebuildPlanes();

			if (planes == null)
				return true;

			for (int i = 0; i < 6; i++)
			{
				// For each plane, picks the corner with the lowest signed distance. The box
				// therefore passes only if all eight corners are on the inner side of all six
				// planes.
				Float3 posVertex = new Float3( planes[ i ].Normal.X >= 0 ? aabb.min.X : aabb.max.X,
																			 planes[ i ].Normal.Y >= 0 ? aabb.min.Y : aabb.max.Y,
																			 planes[ i ].Normal.Z >= 0 ? aabb.min.Z : aabb.max.Z);
				if (planes[ i ].CalcDistanceFromPlane( posVertex ) < 0) return false;
			}
			return true;
		}

		public bool IsSphereInsideIgnoringNearFar( Float3 point, float radius )
		{
			if (planes == null)
				RebuildPlanes();

			if (planes == null)
				return true;

			// Starts at index 2, skipping the two Z-facing planes that both builds place at
			// indices 0 and 1.
			for (int i = 2; i < 6; i++)
			{
				if (planes[ i ].CalcDistanceFromPlane( point ) < -radius) return false;
			}
			if (cameraType == CameraTypes.Perspective)
			{
				// For perspective cameras, replaces the near and far tests with a check that the
				// sphere is not wholly behind the camera position along -c. This holds when the
				// camera's c axis has unit length.
				if ((point - cameraMatrix.c * radius - cameraMatrix.d).Dot( -cameraMatrix.c ) < 0)
					return false;
			}
			return true;
		}


		public Ray CalculateRay( Float2 screenCoordinate )
		{
			// Maps the coordinate through the shift window first; with shiftCenter (0,0) and
			// shiftCrop (1,1) it passes unchanged.
			screenCoordinate = ( screenCoordinate - shiftCenter ) * shiftCrop;
			switch (cameraType)
			{
				case CameraTypes.Perspective:
				{

					Ray ray = new Ray() { Start = OriginPoint };

					// Computes the image-plane height at unit distance. A vertical field of view
					// of π/2 gives height 2, so screen Y = 1 tilts the direction by one unit along
					// the camera's b axis.
					float height = 2 * (float) Math.Tan( PerspectiveVFov / (2.0f) );
					float width = height * aspectRatio;

					ray.Direction = -cameraMatrix.c;
					ray.Direction = ray.Direction.Add( Float3.Scale( cameraMatrix.a, width * ( screenCoordinate.X * 0.5f) ) );
					ray.Direction = ray.Direction.Add( Float3.Scale( cameraMatrix.b, height * ( screenCoordinate.Y * 0.5f) ) );
					ray.Direction = ray.Direction.Normalize();

					return ray;
				}
				case CameraTypes.Ortho:
				{
					Ray ray = new Ray();

					float width = orthoHeight * aspectRatio;

					// Orthographic rays all share direction -c and start offset from the camera
					// position by the screen coordinate scaled by width and orthoHeight.
					ray.Start = cameraMatrix.d + ( cameraMatrix.a * screenCoordinate.X * width) + ( cameraMatrix.b * screenCoordinate.Y * orthoHeight);
					ray.Direction = -cameraMatrix.c;

					return ray;
				}
				case CameraTypes.Spherical:
				{
					// Screen X becomes π + π·x (0 to 2π over -1..1) and screen Y becomes π/2·y;
					// these go to FromPolar with length 1, and the result is rotated by the
					// camera's 3x3 part only.
					return new Ray( cameraMatrix.d, cameraMatrix.Transform3x3( Float3.FromPolar( (float)Math.PI + (float)Math.PI * screenCoordinate.x, (float)Math.PI *  0.5f * screenCoordinate.y, 1 ) ) );
				}
				default:
					return new Ray() { Start = Float3.Origin, Direction = Float3.NegZAxis };
			}
		}

		public Float3 Project( Float3 coordinate )
		{
			// Applies the view matrix, then the projection, then ProjectHomogeneous to reduce the
			// 4D result back to 3D.
			var res = ProjectionMatrix.Transform( new Float4( ViewMatrix.Transform( coordinate ), 1f ) );
			return res.ProjectHomogeneous();
		}

		/// <summary>
		/// Meant for a using block: the helper suspends rebuilds as soon as it is created and
		/// resumes them, with any pending rebuild, on Dispose.
		/// </summary>
		public FrustumSuspendedRebuildDisposableHelper DoSuspendRebuildingPlanes()
		{
			return new FrustumSuspendedRebuildDisposableHelper( this );
		}

		private void RebuildPlanes()
		{
			if (suspendRebuildPlanes)
			{
				planesDirty = true;
				return;
			}


			planesDirty = false;
			if (cameraType == CameraTypes.Spherical)
			{
				planes = null;
				return;
			} else if (planes == null)
				planes = new Plane[ 6 ];

			switch (cameraType)
			{
			case CameraTypes.Perspective:
			{
				var viewProj = ProjectionMatrixWithShift;
				// These Z terms of the projection are changed before combining with the view
				// matrix, and the two Z-facing planes extracted below come from the changed
				// entries.
				viewProj.c.Z += nearPlane / (nearPlane - farPlane);
				viewProj.d.Z *= 2f;
				// After the transpose, adding each of a, b and c to d, or subtracting it from d,
				// gives a pair of opposite plane equations.
				var viewProjTransform = Matrix44.Transpose( Matrix44.Multiply( viewMatrix, viewProj ) );

				planes[ 0 ] = Plane.FromNormalizedPlaneEquation( new Float3( viewProjTransform.d + viewProjTransform.c ), viewProjTransform.d.W + viewProjTransform.c.W );
				planes[ 1 ] = Plane.FromNormalizedPlaneEquation( new Float3( viewProjTransform.d - viewProjTransform.c ), viewProjTransform.d.W - viewProjTransform.c.W );
				planes[ 2 ] = Plane.FromNormalizedPlaneEquation( new Float3( viewProjTransform.d + viewProjTransform.a ), viewProjTransform.d.W + viewProjTransform.a.W );
				planes[ 3 ] = Plane.FromNormalizedPlaneEquation( new Float3( viewProjTransform.d - viewProjTransform.a ), viewProjTransform.d.W - viewProjTransform.a.W );
				planes[ 4 ] = Plane.FromNormalizedPlaneEquation( new Float3( viewProjTransform.d + viewProjTransform.b ), viewProjTransform.d.W + viewProjTransform.b.W );
				planes[ 5 ] = Plane.FromNormalizedPlaneEquation( new Float3( viewProjTransform.d - viewProjTransform.b ), viewProjTransform.d.W - viewProjTransform.b.W );
			}
			break;
			case CameraTypes.Ortho:
			{

				float width = orthoHeight * aspectRatio;
				// The orthographic side planes sit at the edges of the shift window. With
				// shiftCenter (0,0) and shiftCrop (1,1) they lie at ±width along a and
				// ±orthoHeight along b.
				float xmin = shiftCenter.X - shiftCrop.X;
				float xmax = shiftCenter.X + shiftCrop.X;
				float ymax = shiftCenter.Y + shiftCrop.Y;
				float ymin = shiftCenter.Y - shiftCrop.Y;


				// Make the two Z-axis pointing planes.
				planes[ 0 ] = Plane.FromNormalAndPoint( -cameraMatrix.c, cameraMatrix.d - cameraMatrix.c * nearPlane );
				planes[ 1 ] = Plane.FromNormalAndPoint( cameraMatrix.c, cameraMatrix.d - cameraMatrix.c * farPlane );

				// Each side plane's normal faces toward the opposite edge, so points between the
				// edges get non-negative distances.
				planes[ 2 ] = Plane.FromNormalAndPoint( cameraMatrix.a, cameraMatrix.d + (cameraMatrix.a * width * xmin) );
				planes[ 3 ] = Plane.FromNormalAndPoint( -cameraMatrix.a, cameraMatrix.d + (cameraMatrix.a * width * xmax) );
				planes[ 4 ] = Plane.FromNormalAndPoint( -cameraMatrix.b, cameraMatrix.d + (cameraMatrix.b * orthoHeight * ymax) );
				planes[ 5 ] = Plane.FromNormalAndPoint( cameraMatrix.b, cameraMatrix.d + (cameraMatrix.b * orthoHeight * ymin) );

			}
			break;
			default:
				break;
			}
		}

	}
}
