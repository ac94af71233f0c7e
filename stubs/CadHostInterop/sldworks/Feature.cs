// Stand-in for the CAD host's interop types: a feature of the feature tree.
namespace SolidWorks.Interop.sldworks
{
  public interface Feature
  {
    string Name { get; }

    /// <summary>
    /// 1 when the feature is hidden.
    /// </summary>
    int Visible { get; }

    string GetTypeName2();

    /// <summary>
    /// One flag per configuration asked for.
    /// </summary>
    dynamic IsSuppressed2(int Config_opt, object Config_names);

    Texture GetTexture(string ConfigurationName);

    dynamic GetFaces();
  }
}
