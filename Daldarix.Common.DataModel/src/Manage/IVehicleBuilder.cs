/*
 * Declares vehicle setup on model instances. It builds wheels or calipers from parts and checks
 * for wheels without a caliper parent. It updates the skeleton and checks whether a model is set
 * up as a vehicle. It also computes and applies front wheel turn and adds empty joints to parts.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IVehicleBuilder
    {
        /// <summary>
        /// asWheels selects building wheels rather than calipers from the given parts.
        /// </summary>
        void BuildWheelsOrCalipersFromParts(IEnumerable<IPartInstanceDataModel> parts, bool asWheels, IProgressState progressState);

        bool ContainsWheelWithoutCaliperParent(IModelInstanceDataModel model);

        void UpdateSkeleton(IModelInstanceDataModel model, IProgressState progressState);

        bool IsSetupAsVehicle(IModelInstanceDataModel model);

        float CalculateWheelTurn(IModelInstanceDataModel model);

        void TurnFrontWheels(IModelInstanceDataModel model, float radians);

        void AddEmptyJoints(IEnumerable<IPartInstanceDataModel> parts);
    }
}
