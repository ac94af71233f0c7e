using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Daldarix.Presentation.BasicControls.ListView;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// List of the parts chosen for one role of the vehicle (a wheel, the wheels, a calliper); its
    /// data context is that role's part list view model, whose PartCollection it shows.
    /// </summary>
    public class PartSelectionListView : UserControl
    {
        public PartSelectionListView()
        {
            PART_ExtendedListView = new ExtendedListView();
            PART_ExtendedListView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PartCollection"));
            PART_ExtendedListView.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedPartViewModel"));
            Content = PART_ExtendedListView;
        }

        public ExtendedListView PART_ExtendedListView { get; }
    }
}
