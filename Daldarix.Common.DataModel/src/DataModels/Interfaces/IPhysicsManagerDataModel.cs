/*
 * Physics settings: gravity, simulation step size and an earthquake-effect toggle, all read-only.
 */
using System.Reflection;
using Daldarix.Common.Interfaces;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IPhysicsManagerDataModel : IBaseDataModel, ICloneableWithGuids
    {
        bool EnableEarthquakeEffect { get; }

        float Gravity { get; }

        float StepSize { get; }
    }
}
