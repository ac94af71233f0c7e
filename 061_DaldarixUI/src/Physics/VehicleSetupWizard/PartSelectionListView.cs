using System.Windows.Controls;
using Daldarix.Presentation.BasicControls.ListView;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// List of the parts chosen for one role of the vehicle (a wheel, the wheels, a calliper).
    /// </summary>
    public class PartSelectionListView : UserControl
    {
        public PartSelectionListView()
        {
            PART_ExtendedListView = new ExtendedListView();
            Content = PART_ExtendedListView;
        }

        public ExtendedListView PART_ExtendedListView { get; }
    }
}
