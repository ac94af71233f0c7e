using System.Windows.Controls;

namespace Daldarix.UI.MeshRefinement
{
    /// <summary>
    /// Mesh refinement settings of the selected parts, older form.
    /// </summary>
    public class LegacyMeshRefinementControl : UserControl
    {
    }
}
