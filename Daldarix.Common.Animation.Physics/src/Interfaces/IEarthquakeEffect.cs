/*
 * Describes an earthquake shake that is started, advanced by elapsed time on each update and
 * stopped, and that exposes its progress.
 */
namespace Daldarix.Common.Animation.Physics.Interfaces
{
    public interface IEarthquakeEffect
    {
        bool IsActive { get; }

        void Apply();

        void Stop();

        void Update(float deltaTime);

        float ShakeProgressValue { get; set; }
    }
}
