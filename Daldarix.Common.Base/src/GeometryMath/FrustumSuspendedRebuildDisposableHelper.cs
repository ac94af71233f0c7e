/*
 * Suspends plane rebuilding on a Frustum for its lifetime. The first Dispose resumes rebuilding,
 * which runs any rebuild deferred in the meantime.
 */
using System;
namespace Daldarix.Common.Base.GeometryMath
{
	public class FrustumSuspendedRebuildDisposableHelper : IDisposable
	{
		public Frustum Frust { get; set; }
		private bool _disposed = false;

		public FrustumSuspendedRebuildDisposableHelper( Frustum f ) {
			Frust = f;
			Frust.SuspendRebuildPlanes = true;
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
			if (_disposed)
				return;

			Frust.SuspendRebuildPlanes = false;
			_disposed = true;
		}
	}
}
