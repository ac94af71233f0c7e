/*
 * Code-behind for the fixed-date sunlight page. After the base class sets the buttons, it links
 * the next page back here and fills in today's date on the first visit.
 */
using System;
using System.Windows.Controls;
using Daldarix.LocalizationResources.CommonResources;
using System.Windows;
using Daldarix.Presentation.BasicControls.Wizard;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    /// <summary>
    /// Interaction logic for SunlightAnimationFixedDatePage.xaml
    /// </summary>
    public partial class SunlightAnimationFixedDatePage
    {
        /// <summary>
        /// Stays true until UpdateButtons first runs, so a date the user picks survives later
        /// visits.
        /// </summary>
        private bool _isFirstVisit = true;

        public SunlightAnimationFixedDatePage()
        {
            InitializeComponent();
        }

        public override void UpdateButtons()
        {
            base.UpdateButtons();
            NextPage.PreviousPage = this;

            // on the first visit set the date to today
            if (_isFirstVisit)
            {
                // DateTime.Now carries the current time too; the picker's SelectedDate receives it
                // as is.
                DatePicker.SelectedDate = DateTime.Now;
                _isFirstVisit = false;
            }
        }
    }
}
