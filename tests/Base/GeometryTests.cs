/*
 * Checks the Base geometry types: ray picking of a turned box, frustum containment and projection,
 * matrix products and inversion, a look-at view, finding the time of a sun incline and the bins of
 * a point locator. A shared perspective camera and tolerance serve most tests. The sun test uses a
 * fixed-offset time zone so its result does not hang on the machine's zone.
 */
using System;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Xunit;

namespace Daldarix.Tests.Base
{
	public class GeometryTests
	{
		/// <summary>
		/// Used both for matching values and for widening the box so hits on its faces count.
		/// </summary>
		private const float Tolerance = 1e-4f;

		/// <summary>
		/// Camera at the origin looking down -z with a 90 degree vertical field of view, square
		/// image, near 0.1 and far 100.
		/// </summary>
		private static Frustum PerspectiveCamera()
		{
			return new Frustum
			{
				CameraType = CameraTypes.Perspective,
				PerspectiveVFov = (float)(Math.PI / 2),
				AspectRatio = 1f,
				NearPlane = 0.1f,
				FarPlane = 100f,
				CameraMatrix = Matrix34.LookAt(Float3.Origin, new Float3(0, 0, -1), Float3.YAxis)
			};
		}

		/// <summary>
		/// Picks the box the way a hit test does with the Base types: the ray meets each face plane,
		/// and a hit in front of the ray start counts when it lies on the box in box space.
		/// </summary>
		private static bool RayHitsBox(Ray ray, OrientedBox box)
		{
			// Hits are taken back into box space, where the box is its axis-aligned bounds.
			Matrix34 toBox = box.matrix.Invert();
			AxisAlignedBoundingBox faces = box.aabb;
			faces.ExpandBy(Tolerance);
			foreach (Plane plane in box.GetPlanes())
			{
				// A hit must lie ahead of the ray start, with a positive dot product along the
				// direction, and within the widened bounds.
				if (plane.CalcRayIntersection(ray, out Float3 hit)
					&& Float3.Dot(hit - ray.Start, ray.Direction) > 0
					&& faces.IncludesPoint(toBox.Transform(hit)))
				{
					return true;
				}
			}
			return false;
		}

		private static void AssertNear(Float3 expected, Float3 actual)
		{
			Assert.True(Float3.Matches(expected, actual, Tolerance), "expected " + expected + " but was " + actual);
		}

		[Fact]
		public void CameraRayHitsATurnedBoxAheadAndMissesItToTheSide()
		{
			Frustum camera = PerspectiveCamera();
			// A 2-unit box turned 0.5 rad about y, centred 10 ahead of the camera.
			OrientedBox box = new OrientedBox(
				new AxisAlignedBoundingBox(new Float3(-1, -1, -1), new Float3(1, 1, 1)),
				Matrix34.RotationY(0.5f) * Matrix34.Translation(0, 0, -10));

			Assert.True(RayHitsBox(camera.CalculateRay(new Float2(0, 0)), box));
			// x = 0.5 on screen looks 0.5 to the side per unit ahead: 5 units off at the box.
			Assert.False(RayHitsBox(camera.CalculateRay(new Float2(0.5f, 0)), box));
		}

		[Fact]
		public void FrustumHoldsPointsInViewAndRejectsThoseBehindBesideAndPastFar()
		{
			Frustum camera = PerspectiveCamera();

			// With a 90 degree field of view and square image the edges lie as far to the side as
			// ahead: at 10 ahead, 9 off is in view and 11 is not; 150 ahead is past the far plane
			// at 100.
			Assert.True(camera.IsPointInside(new Float3(0, 0, -10)));
			Assert.True(camera.IsPointInside(new Float3(9, -9, -10)));
			Assert.False(camera.IsPointInside(new Float3(0, 0, 10)));
			Assert.False(camera.IsPointInside(new Float3(11, 0, -10)));
			Assert.False(camera.IsPointInside(new Float3(0, 11, -10)));
			Assert.False(camera.IsPointInside(new Float3(0, 0, -150)));
		}

		[Fact]
		public void ClosestPointOnARayWithALongDirectionIsTheFootOfThePerpendicular()
		{
			Ray ray = new Ray(new Float3(1, 0, 0), new Float3(2, 0, 0));

			// The closest point does not depend on the direction's length: (4,3,0) falls on x = 4.
			AssertNear(new Float3(4, 0, 0), ray.CalcClosestPointUnbounded(new Float3(4, 3, 0)));
		}

		[Fact]
		public void InvertUndoesScaleRotationAndTranslation()
		{
			Matrix34 m = Matrix34.Compose(new Float3(1, -2, 3), new Float3(2, 0.5f, 3), new Float3(0.3f, -0.7f, 1.1f));
			Float3 p = new Float3(0.5f, -2, 7);

			// The inverse must undo the matrix from either side.
			Assert.True(Matrix34.Matches(Matrix34.Identity, m.Invert() * m, Tolerance));
			Assert.True(Matrix34.Matches(Matrix34.Identity, m * m.Invert(), Tolerance));
			AssertNear(p, m.Invert().Transform(m.Transform(p)));
		}

		[Fact]
		public void ProductAppliesTheLeftMatrixFirst()
		{
			Matrix34 first = Matrix34.Scale(new Float3(2, 1, 1));
			// Under the left-first rule, this turns first and then moves up z.
			Matrix34 second = Matrix34.Rotation((float)(Math.PI / 2), Float3.ZAxis) * Matrix34.Translation(0, 0, 5);
			Float3 p = new Float3(1, 0, 0);

			// Scaled to (2,0,0), turned a quarter about z to (0,2,0), then moved up z.
			AssertNear(new Float3(0, 2, 5), (first * second).Transform(p));
			AssertNear(second.Transform(first.Transform(p)), (first * second).Transform(p));
			// Transform3x3 leaves out the translation.
			AssertNear(new Float3(0, 2, 0), (first * second).Transform3x3(p));
		}

		[Fact]
		public void LookAtViewPutsTheTargetStraightAheadOnMinusZ()
		{
			Float3 eye = new Float3(3, 4, 5);
			Float3 target = new Float3(1, 0, -1);

			Matrix34 view = Matrix34.LookAtView(eye, target, Float3.YAxis);

			AssertNear(new Float3(0, 0, -Float3.Distance(eye, target)), view.Transform(target));
			// The eye goes to the origin, and the target lies ahead on -z at its distance.
			AssertNear(Float3.Origin, view.Transform(eye));
		}

		[Fact]
		public void PerspectiveProjectionMapsNearToDepthZeroFarToOneAndTheFovEdgeToOne()
		{
			Frustum camera = PerspectiveCamera();

			// Depth is 0 at the near plane of 0.1 and 1 at the far plane of 100.
			Assert.Equal(0f, camera.Project(new Float3(0, 0, -0.1f)).Z, 4);
			Assert.Equal(1f, camera.Project(new Float3(0, 0, -100f)).Z, 4);
			// With a 90 degree field of view a point 10 ahead and 10 up lies on the top edge.
			Assert.Equal(1f, camera.Project(new Float3(0, 10, -10)).Y, 4);
			Assert.Equal(-1f, camera.Project(new Float3(-10, 0, -10)).X, 4);
		}

		[Fact]
		public void TimeFromSunInclineGivesThatInclineBackOnTheSameSideOfNoon()
		{
			// Boston, 21 June, on its summer clock.
			float longitude = (float)(-71.06 * Math.PI / 180), latitude = (float)(42.36 * Math.PI / 180);
			// A constant offset of -4 hours with no daylight changes.
			TimeZone zone = new FixedZone(TimeSpan.FromHours(-4));
			DateTime morning = new DateTime(2024, 6, 21, 9, 0, 0);
			DateTime afternoon = new DateTime(2024, 6, 21, 17, 0, 0);

			// The same 20 degree incline is sought from a morning and an afternoon start; each
			// result must stay on its start's side of noon.
			DateTime found = SunAngleCalculator.CalculateTimeFromIncline(longitude, latitude, zone, morning, 20.0);
			DateTime foundLate = SunAngleCalculator.CalculateTimeFromIncline(longitude, latitude, zone, afternoon, 20.0);
			// The incline is computed back from the found time, with the zone's offset for that
			// time.
			double incline = SunAngleCalculator.CalculateSunIncline(SunAngleCalculator.CalculateSunVector(longitude, latitude, zone.GetUtcOffset(found), found));

			Assert.Equal(morning.Date, found.Date);
			Assert.InRange(incline, 19.8, 20.2);
			Assert.True(found < foundLate, found + " / " + foundLate);
		}

		[Fact]
		public void PointLocatorYMinBinsAreTheBottomRowForFourBinsPerAxis()
		{
			// 30 points give four bins per axis.
			PointLocator locator = new PointLocator(30, new Float3(0, 0, 0), new Float3(1, 1, 1));
			Assert.Equal(64, locator.Bins.Count);
			for (int index = 0; index < locator.Bins.Count; index++)
				Assert.True(locator.IsYMinBin(index) == (locator.Bins[index].Ymin == 0f), "bin " + index);
		}
	
		/// <summary>
		/// A time zone with a fixed offset, so results do not depend on the machine's zone.
		/// </summary>
		private class FixedZone : TimeZone
		{
			private readonly TimeSpan offset;

			public FixedZone(TimeSpan offset)
			{
				this.offset = offset;
			}

			public override string StandardName => "Fixed";

			public override string DaylightName => "Fixed";

			/// <summary>
			/// Start and end at DateTime.MinValue with a zero delta give no daylight saving.
			/// </summary>
			public override System.Globalization.DaylightTime GetDaylightChanges(int year) => new System.Globalization.DaylightTime(DateTime.MinValue, DateTime.MinValue, TimeSpan.Zero);

			public override TimeSpan GetUtcOffset(DateTime time) => offset;
		}
	}
}
