using System.Windows;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.UI.ProjectCleaner
{
	/// <summary>
	/// Interaction logic for ProjectCleanerDialog.xaml
	/// </summary>
	public partial class ProjectCleanerDialog : WindowBase
	{
		/// <summary>
		/// All content comes from the XAML; there is no other logic.
		/// </summary>
		public ProjectCleanerDialog()
		{
			this.InitializeComponent();
		}
	}
}
