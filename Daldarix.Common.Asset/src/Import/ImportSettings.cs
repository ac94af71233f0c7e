using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Asset.Import
{
  /// <summary>
  /// How a model was imported: its name, the material and joint mappings of its scene nodes and
  /// the mesh processing settings. Stored in the project file with the imported model.
  /// </summary>
  [Serializable]
  public class ImportSettings
  {
    public ImportSettings()
    {
      MaterialMapping = new ImportMapping();
      JointMapping = new ImportMapping();
    }

    public string ModelName { get; set; }

    public ImportMapping MaterialMapping { get; set; }

    public ImportMapping JointMapping { get; set; }

    public ImportDataProcessorSettings ImportDataProcessorSettings { get; set; }

    /// <summary>
    /// The files the mapped scene nodes come from, each once.
    /// </summary>
    public IList<Uri> GetReferencedUris()
    {
      return MaterialMapping.GetAllGroups().Concat(JointMapping.GetAllGroups()).SelectMany(g => g.GetReferencedUris()).Distinct().ToList();
    }

    public void ChangeGuidReference(Guid oldGuid, Guid newGuid)
    {
      MaterialMapping.ChangeGuidReference(oldGuid, newGuid);
      JointMapping.ChangeGuidReference(oldGuid, newGuid);
    }
  }
}
