using System.Windows.Controls;

namespace Daldarix.UI.MeshRefinement
{
    /// <summary>
    /// Mesh refinement settings of the selected parts.
    /// </summary>
    public class MeshRefinementControl : UserControl
    {
    }
}
