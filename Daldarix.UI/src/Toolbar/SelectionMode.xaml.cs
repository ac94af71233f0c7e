/*
 * Code-behind for a user control that has no logic of its own and only builds its XAML content on
 * construction.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.UI.Toolbar
{
	/// <summary>
	/// Interaction logic for SelectionMode.xaml
	/// </summary>
	public partial class SelectionMode : UserControl
	{
		public SelectionMode()
		{
			InitializeComponent();
		}

	}
}
