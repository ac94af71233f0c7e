// Stand-in for the CAD host's interop types: a document (part, assembly or drawing) as the host hands it out.
namespace SolidWorks.Interop.sldworks
{
  public interface ModelDoc2 : IModelDoc2
  {
    ConfigurationManager ConfigurationManager { get; }

    FeatureManager FeatureManager { get; }

    dynamic ActiveView { get; }

    bool Visible { get; set; }

    dynamic GetModelViewNames();

    int GetLightSourceCount();

    bool ShowConfiguration2(string ConfigurationName);
  }
}
