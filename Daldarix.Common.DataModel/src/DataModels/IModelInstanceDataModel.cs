/*
 * Describes a model placed in a world: a physics collider that also carries draw state and mesh
 * refinement, owns its part instances and path points, keeps its import settings and source file,
 * and flags itself as turntable, car or prop. Most members are read-only. The turntable parent,
 * import path, reimport flag, import time stamp, collider data and default car simulation pose are
 * settable, so code outside the model can update them.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using System;
    using System.IO;
    using System.Reflection;
    using Daldarix.Common.DataModel.Base;
    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Project.Base;

    [Obfuscation(Exclude = true)]
    public interface IModelInstanceDataModel : IPhysicsColliderDataModel, IDrawState, IMeshRefinable
    {
        /// <summary>
        /// Nullable, so a model may carry no turntable parent GUID at all.
        /// </summary>
        Guid? TurntableParentGuid { get; set; }

        bool IsTurntable { get; }

        bool IsCar { get; }

        bool IsProp { get; }

        bool LocalLightingAndReflection { get; }

        bool ReflectInOtherModels { get; }

        bool ShowInEnvironmentPassesOnly { get; }

        Float2 GroundShadowScale { get; }

        float GroundShadowIntensity { get; }

        int GroundShadowQuality { get; }

        float Opacity { get; }

        /// <summary>
        /// Contains the part instances of this Model.
        /// </summary>
        IObservableEnumerable<IPartInstanceDataModel> Parts { get; }

        IObservableEnumerable<IPhysicsPointDataModel> PathPoints { get; }

        IImportSettingsDataModel ImportSettings { get; }

        string ImportFilePath { get; set; }

        bool AutomaticallyReimportFile { get; set; }

        DateTime DataModelImportTimeStamp { get; set; }

        MemoryStream ColliderData { get; set; }

        Matrix34 DefaultPhysSimStateCarPos { get; set; }
    }
}
