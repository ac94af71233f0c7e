/*
 * A tab item that carries one wizard page and uses its NavigationIdentifier as the header, empty
 * for a null page.
 */
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Wizard
{
    public class WizardNavigationTabItem : TabItem
    {
        public WizardNavigationTabItem(WizardPage page)
        {
            Page = page;
            Header = Page != null ? Page.NavigationIdentifier : string.Empty;
        }
        public WizardPage Page { get; }
    }
}
