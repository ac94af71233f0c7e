/*
 * Categories for progress jobs, numbered implicitly from 0 with Unspecified first. CreateJob can
 * take one, and SupportsCategory tests it.
 */
namespace Daldarix.Common.Interfaces.Progress
{
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum ProgressCategories
    {
        Unspecified,
        Test,
        Suppressed,
        Drawing,
        Render,
        Raytracing,
        Load,
        Save,
        Process,
        Geometry,
        Physics,
        Image,
        Import,
        ExternalImporter,
        Export,
        UI,
        Package,
        Unpackage
    }
}
