/*
 * Declares decal helpers. They pick in a draw control to compute a decal's projection or assign
 * projected parts, and project across multiple parts. They check an image file for alpha support
 * and compute orientation matrices. They also convert texture tile and shift values to spherical
 * latitude and longitude offsets and to arc lengths.
 */
using System.Reflection;
using System.Windows;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IDecalHelpers
    {
        /// <summary>
        /// Picks at mousePoint in targetControl to compute a new projection for editingDataModel;
        /// preserveTangentSpace and dropping are passed through with the progress state.
        /// </summary>
        bool DoPickingToComputeNewDecalProjection(IDrawControl targetControl, Point mousePoint,
            IDecalDataModel editingDataModel, bool preserveTangentSpace, IProgressState progressState, bool dropping);

        bool DoPickingToAssignNewProjectedParts(IDrawControl targetControl, Point mousePoint,
            IDecalDataModel editingDataModel, IProgressState progressState);

        bool DoMultiplePartDecalProjection(IDecalDataModel editingDataModel, IProgressState progressState);

        bool DecalImageSupportsAlpha(string filename);

        /// <summary>
        /// Both matrix getters return their matrix through the out result parameter, and the bool
        /// return carries the outcome.
        /// </summary>
        bool GetZNormalMatrix(IDecalDataModel editingDataModel, IProgressState progressState, bool preserveTangentSpace, out Matrix34 result);
        bool GetCylindricalAxisNormalMatrix(IDecalDataModel editingDataModel, IProgressState progressState, bool preserveTangentSpace, out Matrix34 result);

        /// <summary>
        /// The recomputed shift comes back through newShift, derived from value together with
        /// currentTile and currentShift.
        /// </summary>
        void SetTileAboutCenter(TextureOperations newOps, float value, float currentTile, float currentShift, out float newShift);
        float GetShiftTAsValue(TextureOperations newOps, float currentTile, float currentShift);

        float GetSphericalOffsetLatitude(TextureOperations texOps);
        float GetSphericalOffsetLongitude(TextureOperations texOps);
        float GetSphericalOffsetLatLong(TextureOperations texOps, float fullAngle, float tile, float shift, float preScale);

        float SetShiftFromSphericalLatitudeAngle(TextureOperations texOps, float value);
        float SetShiftFromSphericalLongitudeAngle(TextureOperations texOps, float value);
        float SetSphericalOffsetLatLong(TextureOperations texOps, float value, float fullAngle, float tile, float preScale);

        /// <summary>
        /// Takes a radius with an angle and returns a length, while GetAngleForDesiredArcLength
        /// takes a radius with a length and returns the angle.
        /// </summary>
        float GetArcLength(float radiusIn, float angleIn);
        float GetAngleForDesiredArcLength(float radiusIn, float lengthIn);
    }
}
