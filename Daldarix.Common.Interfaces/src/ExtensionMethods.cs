/*
 * Static helpers that convert between WPF, System.Drawing and the Float2/Int2 types, put a timeout
 * on a task, split flag enums, size pixel formats and map mesh-refinement settings to editor
 * ranges and a 0..1 tessellation quality. TimeoutAfter hands back a proxy task that a one-shot
 * timer and a continuation on the source task race to complete, and MarshalTaskResults copies the
 * source outcome. CalcTqFromAdvanced and CalcAdvancedFromTq are inverse mappings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Daldarix.Common.Interfaces
{
	public static partial class ExtensionMethods
	{
		#region Convert System.Windows wich Daldarix.Common.Base.Types
		public static Daldarix.Common.Base.Types.Float2 ToFloat2(this global::System.Windows.Point point)
		{
			return new Daldarix.Common.Base.Types.Float2(point.X, point.Y);
		}

		public static Daldarix.Common.Base.Types.Float2 ToFloat2(this global::System.Windows.Vector vector)
		{
			return new Daldarix.Common.Base.Types.Float2(vector.X, vector.Y);
		}

		public static Daldarix.Common.Base.Types.Float2 ToFloat2(this global::System.Windows.Size size)
		{
			return new Daldarix.Common.Base.Types.Float2(size.Width, size.Height);
		}

		public static global::System.Windows.Point ToPoint(this Daldarix.Common.Base.Types.Float2 float2)
		{
			return new global::System.Windows.Point(float2.X, float2.Y);
		}

		public static global::System.Windows.Vector ToVector(this Daldarix.Common.Base.Types.Float2 float2)
		{
			return new global::System.Windows.Vector(float2.X, float2.Y);
		}

		public static global::System.Windows.Size ToSize(this Daldarix.Common.Base.Types.Float2 float2)
		{
			return new global::System.Windows.Size(float2.X, float2.Y);
		}


		/// <summary>
		/// The casts truncate toward zero rather than round, so a point (2.7, -2.7) becomes Int2
		/// (2, -2); the Vector, Size and Drawing.Point overloads below behave the same way.
		/// </summary>
		public static Int2 ToInt2(this global::System.Windows.Point point)
		{
			return new Int2((int)point.X, (int)point.Y);
		}

		public static Int2 ToInt2(this global::System.Windows.Vector vector)
		{
			return new Int2((int)vector.X, (int)vector.Y);
		}

		public static Int2 ToInt2(this global::System.Windows.Size size)
		{
			return new Int2((int)size.Width, (int)size.Height);
		}

		public static global::System.Windows.Point ToPoint(this Daldarix.Common.Base.Types.Int2 int2)
		{
			return new global::System.Windows.Point(int2.X, int2.Y);
		}

		public static global::System.Windows.Vector ToVector(this Daldarix.Common.Base.Types.Int2 int2)
		{
			return new global::System.Windows.Vector(int2.X, int2.Y);
		}

		public static global::System.Windows.Size ToSize(this Daldarix.Common.Base.Types.Int2 int2)
		{
			return new global::System.Windows.Size(int2.X, int2.Y);
		}
		public static global::System.Windows.Point ToPoint(this global::System.Drawing.Point point)
		{
			return new global::System.Windows.Point(point.X, point.Y);
		}

		public static global::System.Drawing.Point ToPoint(this global::System.Windows.Point point)
		{
			return new Point((int)point.X, (int)point.Y);
		}

		/// <summary>
		/// Each of the four values is truncated on its own, so Rect (1.6, 0, 2.6, 1) becomes
		/// Rectangle (1, 0, 2, 1) and the right edge moves from 4.2 to 3.
		/// </summary>
		public static global::System.Drawing.Rectangle ToRectangle(this global::System.Windows.Rect rect)
		{
			return new global::System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
		}

		public static global::System.Windows.Rect ToRect(this global::System.Drawing.Rectangle rectangle)
		{
			return new global::System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}

		#endregion

		#region Convert Point to Vector and vice versa
		public static global::System.Windows.Point ToPoint(this global::System.Windows.Vector vector)
		{
			return new global::System.Windows.Point(vector.X, vector.Y);
		}

		public static global::System.Windows.Vector ToVector(this global::System.Windows.Point point)
		{
			return new global::System.Windows.Vector(point.X, point.Y);
		}

		public static global::System.Windows.Point ToPoint(this global::System.Windows.Size size)
		{
			return new global::System.Windows.Point(size.Width, size.Height);
		}

		public static global::System.Windows.Size ToSize(this global::System.Windows.Point point)
		{
			return new global::System.Windows.Size(point.X, point.Y);
		}
		public static global::System.Drawing.Point ToPoint(this global::System.Drawing.Size size)
		{
			return new global::System.Drawing.Point(size.Width, size.Height);
		}

		public static global::System.Drawing.Size ToSize(this global::System.Drawing.Point point)
		{
			return new global::System.Drawing.Size(point.X, point.Y);
		}
		#endregion

		/// <summary>
		/// For a 500 ms timeout, a source finishing at 200 ms has its outcome copied and the timer
		/// disposed, while one still running at 500 ms leaves the proxy faulted with
		/// TimeoutException. The source is never cancelled and keeps running, and any result value
		/// is dropped because the proxy is a plain Task.
		/// </summary>
		public static Task TimeoutAfter(this Task task, int millisecondsTimeout)
		{
			// Short-circuit #1: infinite timeout or task already completed
			if (task.IsCompleted || (millisecondsTimeout == Timeout.Infinite))
			{
				// Either the task has already completed or timeout will never occur.
				// No proxy necessary.
				return task;
			}

			// tcs.Task will be returned as a proxy to the caller
			TaskCompletionSource<VoidTypeStruct> tcs =
				new TaskCompletionSource<VoidTypeStruct>();

			// Short-circuit #2: zero timeout
			if (millisecondsTimeout == 0)
			{
				// We've already timed out.
				tcs.SetException(new TimeoutException());
				return tcs.Task;
			}

			// Set up a timer to complete after the specified timeout period
			Timer timer = new Timer(state =>
		  {
			  // Recover your state information
			  var myTcs = (TaskCompletionSource<VoidTypeStruct>)state;

			  // Fault our proxy with a TimeoutException
			  myTcs.TrySetException(new TimeoutException());
			  return;
		  }, tcs, millisecondsTimeout, Timeout.Infinite);

			// Wire up the logic for what happens when source task completes
			task.ContinueWith((antecedent, state) =>
				{
					// Recover our state data
					var tuple =
						(Tuple<Timer, TaskCompletionSource<VoidTypeStruct>>)state;

					// Cancel the Timer
					tuple.Item1.Dispose();

					// Marshal results to proxy
					MarshalTaskResults(antecedent, tuple.Item2);
				},
				Tuple.Create(timer, tcs),
				CancellationToken.None,
				TaskContinuationOptions.ExecuteSynchronously,
				TaskScheduler.Default);

			// Both the timer callback and the continuation use TrySet calls, so whichever runs
			// first fixes the proxy's outcome and the later call is ignored.
			return tcs.Task;

		}
		/// <summary>
		/// A faulted source passes its whole AggregateException, so awaiting the proxy throws that
		/// AggregateException rather than its inner exception. A non-generic source that ran to
		/// completion gives default(TResult), and any other status leaves the proxy untouched.
		/// </summary>
		internal static void MarshalTaskResults<TResult>(Task source, TaskCompletionSource<TResult> proxy)
		{
			switch (source.Status)
			{
			case TaskStatus.Faulted:
				proxy.TrySetException(source.Exception);
				break;
			case TaskStatus.Canceled:
				proxy.TrySetCanceled();
				break;
			case TaskStatus.RanToCompletion:
				var sourceOfT = source as Task<TResult>;
				proxy.TrySetResult(sourceOfT != null ? sourceOfT.Result : default(TResult));
				break;
			}
		}
		/// <summary>
		/// A zero value returns a one-element list holding it. Otherwise every defined nonzero
		/// member whose bits are all set in e is returned lazily, composites included, so with
		/// Read=1, Write=2 and ReadWrite=3 the value 3 yields Read, Write and ReadWrite.
		/// </summary>
		public static IEnumerable<T> GetFlags<T>(this T e) where T : Enum
		{
			// Parsing "0" gives the enum's zero value even when no member is declared for it.
			Object zero = Enum.Parse(e.GetType(), "0");

			if (Object.Equals(e, zero))
			{
				return new List<T> { e };
			}
			else
			{
				return Enum.GetValues(typeof(T))
					.Cast<T>()
					.Where(all => !object.Equals(all, zero))
					.Where(all => e.HasFlag(all));
			}
		}

		/// <summary>
		/// Eight-bit formats use one byte per channel and every other format four, so Rgba_32F
		/// takes 4 × 4 = 16 bytes per pixel against 4 for Rgba_8.
		/// </summary>
		public static int GetByteCountPerChannel(this PixelFormats format)
		{
			switch (format)
			{
			case PixelFormats.Rgba0_8:
			case PixelFormats.Rgba_8:
			case PixelFormats.Rgb_8:
				return 1;
			default:
				return sizeof(float);
			}
		}
		public static int GetChannelCount(this PixelFormats format)
		{
			switch (format)
			{
			case PixelFormats.Rgba_8:
			case PixelFormats.Rgba_32F:
			case PixelFormats.Rgba0_8:
				return 4;
			case PixelFormats.Rgb_8:
			case PixelFormats.Rgb_32F:
			case PixelFormats.Vector3_32F:
			case PixelFormats.Unit3_32F:
				return 3;
			case PixelFormats.Scalar_32F:
			case PixelFormats.Depth_32F:
			case PixelFormats.ObjectId1_32Int:
				return 1;
			default:
				return 4;
			}
		}

		/// <summary>
		/// The six range helpers depend on the refinement mode: in AutomaticsZoom distance
		/// tolerance runs 0.001..0.5, edge length 0..100 and normal angle 0..180; in any other mode
		/// they run 0..1, 0..1 and 11.25..90.
		/// </summary>
		public static double DistanceToleranceRangeMin(this IMeshRefinementData dm)
		{
			if (dm.MeshRefinement == MeshRefinementMode.AutomaticsZoom)
				return 0.001;

			return 0;
		}

		public static double DistanceToleranceRangeMax(this IMeshRefinementData dm)
		{
			if (dm.MeshRefinement == MeshRefinementMode.AutomaticsZoom)
				return 0.5;
			return 1;
		}

		public static double MaxEdgeLengthRangeMin(this IMeshRefinementData dm)
		{
			return 0;
		}

		public static double MaxEdgeLengthRangeMax(this IMeshRefinementData dm)
		{
			if (dm.MeshRefinement == MeshRefinementMode.AutomaticsZoom)
				return 100;

			return 1;
		}

		public static double NormalAngleToleranceRangeMin(this IMeshRefinementData dm)
		{
			if (dm.MeshRefinement == MeshRefinementMode.AutomaticsZoom)
				return 0;

			return 11.25;
		}
		public static double NormalAngleToleranceRangeMax(this IMeshRefinementData dm)
		{
			if (dm.MeshRefinement == MeshRefinementMode.AutomaticsZoom)
				return 180;

			return 90;
		}

		/// <summary>
		/// Computes log10(1 / (2·DistTolerance)) / 2.4, clamped to 0..1. A tolerance of 0.5 gives
		/// 0, 0.05 gives about 0.417, and about 0.002 or less gives 1; a tolerance of 0 drives the
		/// logarithm to negative infinity and also ends at 1.
		/// </summary>
		public static double CalcTqFromAdvanced(this IMeshRefinementData dm)
		{
			return Math.Min(Math.Max((float)(Math.Log(2 * dm.DistTolerance) / Math.Log(0.1) / 2.4), 0), 1);
		}

		/// <summary>
		/// Quality 0 gives a distance tolerance of 0.5, 0.5 gives about 0.032 and 1 gives about
		/// 0.002; the other two settings are reset to 0.
		/// </summary>
		public static void CalcAdvancedFromTq(this IMeshRefinementData dm, double tessellationQuality)
		{
			dm.NormalAngleTolerance = 0;
			dm.MaxEdgeLength = 0;
			dm.DistTolerance = 0.5 * Math.Pow(0.1, tessellationQuality * 2.4);
		}
	}
}
