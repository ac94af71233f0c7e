/*
 * Context exposing the project versioning manager and the asset versioning manager, each tagged
 * with a concrete type through its Implementation attribute.
 */
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Project.Project;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.Project.Contexts
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IProjectContext
    {
        [Implementation(typeof(Versioning.ProjectVersioningManager))]
        IProjectVersioningManager ProjectVersioningManager { get; }

        [Implementation(typeof(Common.Asset.Versioning.VersioningManager))]
        IVersioningManager VersioningManager { get; }
	}
}
