/*
 * User control whose code does nothing beyond loading its XAML-defined content.
 */
using System.Windows.Controls;

namespace Daldarix.UI.Rendering
{
    /// <summary>   Interaction logic for OutputV.xaml   </summary>

    public partial class OutputV : UserControl
    {

        #region Constructors

        public OutputV()
        {
            this.InitializeComponent();
        }
        #endregion Constructors
    }
}
