using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.Boost;

/// <summary>
/// Interaction logic for BoostConnection.xaml
/// </summary>
public partial class BoostConnection : UserControl
{
    public BoostConnection()
    {
        InitializeComponent();
    }
}
