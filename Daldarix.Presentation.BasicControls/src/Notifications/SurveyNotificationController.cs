using System.Diagnostics;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    /// <summary>
    /// Counts application and render launches for the survey notification and records the user's answer to it.
    /// </summary>
    public class SurveyNotificationController
    {
        private readonly IUserSettings userSettings;

        public SurveyNotificationController(IUserSettings userSettings)
        {
            this.userSettings = userSettings;
        }

        /// <summary>
        /// The survey's address. Empty while no survey is offered, which the callers take as the survey done.
        /// </summary>
        public string Link { get; set; } = string.Empty;

        /// <summary>
        /// Counts one more render launch, or one more application launch.
        /// </summary>
        public void Savesurvey(bool renderLaunched)
        {
            if (renderLaunched)
            {
                userSettings.TimesRenderLaunched++;
            }
            else
            {
                userSettings.TimesAppLaunched++;
            }
        }

        /// <summary>
        /// The survey window's answer: true opens the survey, true and false end the offer, null (remind me) keeps it.
        /// </summary>
        public void Answered(bool? result)
        {
            if (result == true)
            {
                Process.Start(Link);
            }
            if (result.HasValue)
            {
                userSettings.SurveyCompleted = true;
            }
        }
    }
}
