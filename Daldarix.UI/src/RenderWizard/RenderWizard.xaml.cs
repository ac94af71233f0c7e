/*
 * A wizard window that places the given pages on its WizardCanvas. Clicking the window's own
 * surface takes keyboard focus away from any child control.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Presentation.BasicControls.Wizard;

namespace Daldarix.UI.RenderWizard
{
    /// <summary>
    /// Interaction logic for RenderWizard.xaml
    /// </summary>
    public partial class RenderWizard : WizardWindow
    {
        public RenderWizard()
        {
            InitializeComponent();
            
            // This is important so that the tabbing will work properly
            FocusManager.SetIsFocusScope(this, false);

            this.Focusable = true;
            this.MouseDown += new MouseButtonEventHandler(RenderWizardMouseDown);
        }

        /// <summary>
        /// Call this after construction: the base Initialize runs first, and then Configure
        /// attaches the page set and the start page to the canvas.
        /// </summary>
        public void Initialize(HashSet<WizardPage> pages, WizardPage startPage)
        {
            Initialize();
            Configure(WizardCanvas, pages, startPage);
        }

        void RenderWizardMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled stops it from bubbling further. Focusing the window and
            // then clearing keyboard focus leaves no control with the keyboard.
            e.Handled = true;
            Focus();
            Keyboard.ClearFocus();
        }
    }
}
