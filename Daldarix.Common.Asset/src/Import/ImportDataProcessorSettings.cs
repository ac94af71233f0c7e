/*
 * Holds the settings for processing imported data and compares them by value. GetHashCode and
 * Equals use the mesh optimization tolerance, the refinement settings and the importer hint. The
 * Create factories set the tolerance to zero, and Clone copies the refinement settings through
 * their own Clone.
 */
using System;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Common.Asset.Import
{
  [Serializable]
  public class ImportDataProcessorSettings
  {
    public float MeshOptimizationTolerance { get; set; }
    public MeshRefinementData MeshRefinementSettings { get; set; }
    public ImporterHint ImporterHint { get; set; }
    /// <summary>
    /// True only when MeshRefinementSettings is set. Settings built in Create from a refinement
    /// object that is not a MeshRefinementData report false, because the cast there yields null.
    /// </summary>
    public bool ProvidesTessellatableGeometryData { get { return MeshRefinementSettings != null; } }

    public ImportDataProcessorSettings() { }

    public string RootNodeName { get; set; } = "";


    public static ImportDataProcessorSettings Create(IMeshRefinementData meshRefinementSettings, ImporterHint hint, string rootNodeName)
    {
      return new ImportDataProcessorSettings()
      {
        MeshOptimizationTolerance = 0.0f,
        RootNodeName = rootNodeName,
        MeshRefinementSettings = meshRefinementSettings as MeshRefinementData,
        ImporterHint = hint,
      };
    }

    /// <summary>
    /// Builds settings with no refinement data and the default hint, so
    /// ProvidesTessellatableGeometryData is false.
    /// </summary>
    public static ImportDataProcessorSettings Create(string rootNodeName)
    {
      return Create(null, default(ImporterHint), rootNodeName);
    }

    public override bool Equals(object obj)
    {
      ImportDataProcessorSettings that = obj as ImportDataProcessorSettings;
      if (that == null)
        return false;

      // The tolerance is compared with MathHelpers.FloatingEqual rather than ==. The refinement
      // settings are compared with the static object.Equals, which treats two nulls as equal.
      if (!MathHelpers.FloatingEqual(MeshOptimizationTolerance, that.MeshOptimizationTolerance))
        return false;

      if (!Equals(MeshRefinementSettings, that.MeshRefinementSettings))
        return false;

      if (ImporterHint != that.ImporterHint)
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      int hash = unchecked(17 * 31);
      hash = (hash + MeshOptimizationTolerance.GetHashCode()) * 31;
      hash = hash + MeshRefinementSettings?.GetHashCode() ?? 0;
      return hash * (31 + ImporterHint.GetHashCode());
    }

    public object Clone()
    {
      return new ImportDataProcessorSettings()
      {
        MeshOptimizationTolerance = MeshOptimizationTolerance,
        MeshRefinementSettings = MeshRefinementSettings?.Clone() as MeshRefinementData,
        ImporterHint = ImporterHint,
      };
    }
  }
}
