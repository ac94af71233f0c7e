/*
 * Shared base for render wizard pages that keeps one enabled flag per wizard button, plus a
 * visibility flag for Apply, all starting true. Each setter stores its flag and then asks the
 * wizard's current page to refresh its buttons. A change on a page that is not current therefore
 * refreshes the current page, not this one. UpdateButtons pushes the flags to the wizard through
 * SetButtonStates. Subclasses call it first and then adjust single buttons.
 */
using Daldarix.Presentation.BasicControls.Wizard;

namespace Daldarix.UI.RenderWizard
{
    /// <summary> Base class for render wizard pages. </summary>

    public abstract class RenderWizardPageBase : WizardPage
    {
        #region Instance Properties

        public bool BackButtonEnabled
        {
            get
            {
                return this._backButtonEnabled;
            }

            set
            {
                this._backButtonEnabled = value;
                // The null checks let a flag be set before the page belongs to a wizard or before
                // any page is current. The value is then applied only by a later UpdateButtons
                // call.
                this.ParentControl?.CurrentPage?.UpdateButtons();
            }
        }

        public bool CancelButtonEnabled
        {
            get
            {
                return this._cancelButtonEnabled;
            }

            set
            {
                this._cancelButtonEnabled = value;
                this.ParentControl?.CurrentPage?.UpdateButtons();
            }
        }

        public bool NextButtonEnabled
        {
            get
            {
                return this._nextButtonEnabled;
            }

            set
            {
                this._nextButtonEnabled = value;
                this.ParentControl?.CurrentPage?.UpdateButtons();
            }
        }

        public bool ApplyButtonEnabled
        {
            get
            {
                return this._applyButtonEnabled;
            }

            set
            {
                this._applyButtonEnabled = value;
                this.ParentControl?.CurrentPage?.UpdateButtons();
            }
        }

        public bool ApplyButtonVisible
        {
            get
            {
                return this._applyButtonVisible;
            }

            set
            {
                this._applyButtonVisible = value;
                this.ParentControl?.CurrentPage?.UpdateButtons();
            }
        }

        #endregion


        #region Instance Methods

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.Back, true, this.BackButtonEnabled, "");
            SetButtonStates(WizardButton.Cancel, true, this.CancelButtonEnabled, "");
            SetButtonStates(WizardButton.Next, true, this.NextButtonEnabled, "");
            // Only Apply has a variable visibility and a caption, taken from the shared localized
            // resources. The other buttons get an empty caption.
            SetButtonStates(WizardButton.Apply, ApplyButtonVisible, this.ApplyButtonEnabled, LocalizationResources.CommonResources.CommonResource.C_Queue);
        }

        #endregion


        #region Data

        private bool _backButtonEnabled = true;
        private bool _cancelButtonEnabled = true;
        private bool _nextButtonEnabled = true;
        private bool _applyButtonEnabled = true;
        private bool _applyButtonVisible = true;

        #endregion
    }
}
