/*
 * Declares a documents-folder path check and a bool-returning repair of missing paths and the
 * default project.
 */
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public interface IFirstRunStuff
    {
        bool IsValidDocumentsFolder(string path);
        bool RepairAnyMissingPathsAndDefaultProject();
    }
}
