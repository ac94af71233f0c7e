// Stand-in for the CAD host's interop types: a component of an assembly.
namespace SolidWorks.Interop.sldworks
{
  public interface Component2
  {
    string Name2 { get; }

    string ReferencedConfiguration { get; }

    MathTransform Transform2 { get; }

    bool IsSuppressed();

    /// <summary>
    /// 0 when suppressed.
    /// </summary>
    int GetSuppression2();

    bool IsHidden(bool ConsiderSuppressed);

    dynamic GetModelDoc2();

    Component2 GetParent();

    dynamic GetBodies3(int BodyType, out object BodiesInfo);

    Texture GetTexture(string ConfigurationName);

    dynamic GetRenderMaterials2(int DisplayStateOption, object DisplayStateNames);

    bool HasMaterialPropertyValues();

    /// <summary>
    /// The entity of the component's model as it stands in the assembly.
    /// </summary>
    object GetCorrespondingEntity(object Entity);

    object GetCorresponding(object Entity);
  }
}
