/*
 * Base window that builds a WizardControl from given pages and places it in a panel. Configure
 * adds handlers that close the window on Apply or Cancel and removes them once the window has
 * closed; Wizard is used by that cleanup, so Configure has to run before the window closes.
 * Initialize centres the window and fixes its size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Wizard
{
    public abstract class WizardWindow : WindowBase
	{
        protected WizardWindow()
        {
        }

        public virtual void Initialize()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
        }

		protected WizardControl Wizard { get; set; }

        /// <summary>
        /// A default Size of 0 by 0 makes WizardControl fall back to 600 by 515.
        /// </summary>
        protected virtual void Configure(Panel panel, HashSet<WizardPage> pages, WizardPage startPage, Size size = new Size())
        {
            Wizard = new WizardControl(pages, startPage, size);
            foreach (var page in pages)
            {
				page.ParentControl = Wizard;
            }

            panel.Children.Add(Wizard);
            // These handlers come on top of those WizardControl uses to forward clicks, so a click
            // reaches both the current page and this window.
            Wizard.GetButton(WizardButton.Apply).Click += ApplyButton_Click;
            Wizard.GetButton(WizardButton.Cancel).Click += CancelButton_Click;
            Closed += Window_Closing;

        }

        protected virtual void ApplyButton_Click(Object sender, RoutedEventArgs e)
        {
          Close();
        }

        protected virtual void CancelButton_Click(Object sender, RoutedEventArgs e)
        {
          Close();
        }

        /// <summary>
        /// Despite its name, this handles Closed and runs after the window has closed.
        /// </summary>
        protected virtual void Window_Closing(object sender, EventArgs eventArgs)
        {
            Wizard.GetButton(WizardButton.Apply).Click -= ApplyButton_Click;
            Wizard.GetButton(WizardButton.Cancel).Click -= CancelButton_Click;
            Closed -= Window_Closing;
        }
    }
}
