using System.Windows.Controls;
using Boost.Common;

namespace Boost.NordaTor
{
    /// <summary>
    /// Interaction logic for BoostMenu.xaml
    /// </summary>
    public partial class BoostMenu : Menu
    {
        /// <summary>
        /// Only loads the XAML-defined menu.
        /// </summary>
        public BoostMenu()
        {
            InitializeComponent();
        }
    }
}
