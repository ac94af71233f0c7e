using System.Reflection;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Instances are responsible and capable for both loading an manipulating project data.
    /// </summary>
    /// <typeparam name="TPackageData">A data instance that encapsulates the .bsproj data.</typeparam>
    [Obfuscation(Exclude = true)]
    public interface IPackageLoadSave<TPackageData>
        where TPackageData : class
    {
        /// <summary>
        /// The path points at the packaged file. Progress is reported through progressState.
        /// </summary>
        TPackageData Load(string packageFilePath, IProgressState progressState);

        /// <summary>
        /// tempLocation is optional, and null leaves the staging location up to the implementation.
        /// </summary>
        void Save(string packageFilePath, TPackageData data, IProgressState progressState, IUserSettings settings, string tempLocation = null);
    }
}
