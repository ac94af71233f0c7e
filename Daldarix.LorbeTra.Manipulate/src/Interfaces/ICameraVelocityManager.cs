/*
 * Declares a contract for adding camera velocity contributions. One method takes a Float3 vector,
 * and each of the other four takes a single float intensity.
 */
#region

using Daldarix.Common.Base.Types;

// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper restore StringLiteralTypo

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    public interface ICameraVelocityManager
    {
        void AddFocusVelocity(Float3 velocity);
        void AddForwardFlattenedVelocity(float intensity);
        void AddRightFlattenedVelocity(float intensity);
        void AddFocusAzimuthRotationVelocity(float intensity);
        void AddEyeAzimuthRotationVelocity(float intensity);
    }
}
