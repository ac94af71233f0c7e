/*
 * Wizard page that commits the width and height values to their bindings when editing ends. On
 * each button refresh, it uses reflection to ask the data context's size view model to update its
 * aspect ratio link.
 */
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.RenderWizard
{
    /// <summary> Interaction logic for RenderWizardSizePage.xaml </summary>

    public partial class RenderWizardSizePage : RenderWizardPageBase
    {
        #region Constructors

        public RenderWizardSizePage()
        {
            InitializeComponent();
            ControlEvents.AddEndedEditingHandler(WidthNumericTextBox, HandleEndedEditing);
            ControlEvents.AddEndedEditingHandler(HeightNumericTextBox, HandleEndedEditing);
        }

        #endregion

        #region Methods
        public override void UpdateButtons()
        {
            base.UpdateButtons();
            this.UpdateLinkToAspectRatio();
        }

        private void UpdateLinkToAspectRatio()
        {
            // If any link is missing (a null DataContext, no property with this name, or no
            // getter), the chain ends as null and nothing is called.
            var rwCustomSizingViewModel = this.DataContext?.GetType().GetProperty("RenderWizardSizeViewModel")?.GetGetMethod()?.Invoke(this.DataContext, null);
            rwCustomSizingViewModel?.GetType().GetMethod(nameof(UpdateLinkToAspectRatio))?.Invoke(rwCustomSizingViewModel, null);
        }

        private void HandleEndedEditing(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement)?.GetBindingExpression(NumericTextBox.ValueProperty)?.UpdateSource();
            // After the value is committed, marking the event handled stops it from travelling
            // further up the element tree.
            e.Handled = true;
        }
        #endregion
    }
}
