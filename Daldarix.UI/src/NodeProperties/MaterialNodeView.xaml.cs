/*
 * Code-behind for the material properties view that loads its XAML and, outside the designer,
 * clears any fixed size.
 */
using System.ComponentModel;
using System.Windows;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.UI.NodeProperties
{
    /// <summary>
    /// Interaction logic for MaterialNodeView.xaml
    /// </summary>
    public partial class MaterialNodeView
    {
        #region Constructors
        public MaterialNodeView()
        {
            this.InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // NaN means Auto in WPF, so the view sizes to its content and container, while
                // design mode keeps the XAML size for preview.
                Width = double.NaN;
                Height = double.NaN;
            }
        }
        #endregion
    }
}
