namespace Daldarix.Common.DataModel.ViewModels {
    using System.ComponentModel;
    using System.Reflection;

    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.Base.Types;

    /// <summary>
    /// Kept out of renaming for binding; this is shared by the import, model and part refinement
    /// view models.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMeshRefinementViewModel : INotifyPropertyChanged {
        // Specifies if Tessellation is Available for use
        bool IsTessellationAvailable { get; }

        // Data for MeshRefinement
        IMeshRefinementData Data { get; set; }

        // Specifies the tessellation mode used
        MeshRefinementMode MeshRefinement { get; set; }

        // Whether we can use simple refinement, if not we have to use advanced refinement
        bool AreSimpleAndAdvancedAllowed { get; }

        // Whether we can use default tessellation type (used to decide whether to enable auto mode or not)
        bool IsDefaultAllowed { get; set; }

        //The total number of polygons in the model
        int PolygonCount { get; set; }

        // Distance Tolerance
        double DistTolerance { get; set; }

        // Distance Tolerance Range Min
        double DistToleranceRangeMin { get; }

        // Distance Tolerance Range Max
        double DistToleranceRangeMax { get; }

        // Normal Angle Tolerance
        double NormalAngleTolerance { get; set; }

        // Normal Angle Tolerance Range Min
        double NormalAngleToleranceRangeMin { get; }

        // Normal Angle Tolerance Range Max
        double NormalAngleToleranceRangeMax { get; }

        // Indicates if Using Max Edge Length property
        bool UseMaxEdgeLength { get; set; }

        // Max Edge Length property
        double MaxEdgeLength { get; set; }

        // Max Edge Length property Range Min
        double MaxEdgeLengthRangeMin { get; }

        // Max Edge Length property Range Max
        double MaxEdgeLengthRangeMax { get; }

        // Subdivision level
        double TessellationQuality { get; set; }
    }
}
