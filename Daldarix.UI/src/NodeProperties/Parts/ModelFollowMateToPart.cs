using System.Windows.Controls;

namespace Daldarix.UI.NodeProperties.Parts
{
	/// <summary>
	/// The follow and mate settings of a model or pattern; its data context is the node's view
	/// model.
	/// </summary>
	public class ModelFollowMateToPart : UserControl
	{
	}
}
