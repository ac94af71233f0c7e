/*
 * Decides whether the first-run window must be shown, and prepares the default location and prompt
 * text it displays. OnBuiltUp does this work. It sets the show flag when the configured documents
 * folder fails validation or when the -firstrun switch is on the command line. Otherwise it asks
 * firstRunStuff to repair missing paths and the default project. It then seeds
 * ContentFolderParentLocation with the user's Personal folder, which also recomputes CanContinue,
 * and builds ChooseContentFolderLocationMessage. ShowWindow may only be read once OnBuiltUp has
 * finished.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    #region

    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.LocalizationResources.ApplicationLayerResources;

    using Microsoft.Practices.ObjectBuilder;

    #endregion

    [Obfuscation(Exclude = true)]
    public class FirstRunViewModel : BaseViewModel, IBuilderAware

    {
        #region Fields

        private readonly IUserSettings userSettings;

        private readonly IComposerProductSettings productSettings;

        private readonly IFirstRunStuff firstRunStuff;

        private string contentFolderParentLocation;

        private bool canContinue;

        private bool showWindow;

        /// <summary>
        /// Set as the last step of OnBuiltUp. Until then the ShowWindow getter throws, so the flag
        /// can't be read before it has been decided.
        /// </summary>
        private bool builtUp;

        #endregion

        #region Constructors and Destructors

        public FirstRunViewModel(IUserSettings userSettings, IFirstRunStuff firstRunStuff,
            IComposerProductSettings productSettings)
        {
            this.userSettings = userSettings;
            this.productSettings = productSettings;
            this.firstRunStuff = firstRunStuff;
        }

        #endregion

        #region Public Properties

        public string ContentFolderParentLocation
        {
            get
            {
                return this.contentFolderParentLocation;
            }
            set
            {
                if (this.contentFolderParentLocation == value)
                {
                    return;
                }
                this.contentFolderParentLocation = value;
                this.RaiseThisPropertyChanged("ContentFolderParentLocation");

                // Continue is allowed only for a rooted path. For example, C:\Docs gives true,
                // while Docs\Sub or null gives false.
                this.CanContinue = Path.IsPathRooted(this.contentFolderParentLocation);
            }
        }

        public string ChooseContentFolderLocationMessage { get; private set; }

        public bool CanContinue
        {
            get
            {
                return this.canContinue;
            }
            set
            {
                if (this.canContinue == value)
                {
                    return;
                }

                this.canContinue = value;
                this.RaiseThisPropertyChanged("CanContinue");
            }
        }

        public bool ShowWindow
        {
            get
            {
                // Precondition: OnBuiltUp must have run first.
                if (!this.builtUp)
                {
                    throw new Exception("Forgot to call OnBuiltUp()");
                }

                return this.showWindow;
            }

            set
            {
                if (this.showWindow == value)
                {
                    return;
                }

                this.showWindow = value;
                this.RaiseThisPropertyChanged("ShowWindow");
            }
        }

        public Uri FirstRunWindowImageSource { get; set; }

        public bool IsProLicense { get; set; }

        #endregion

        #region Public Methods and Operators

        public void OnBuiltUp(string id)
        {
            if (!this.firstRunStuff.IsValidDocumentsFolder(this.userSettings.DocumentsFolder))
            {
                // Writes the field directly, so no ShowWindow change notification is raised during
                // setup.
                this.showWindow = true;
            }

            // Matches a whole argument, ignoring case. This branch forces the window even when the
            // documents folder is valid, and also resets and saves the user settings.
            if (Environment.GetCommandLineArgs().Any(s => s.ToLowerInvariant() == "-firstrun"))
            {
                this.showWindow = true;
                this.userSettings.ResetAndSave();
            }

            // Repair runs only when no first-run window will be shown.
            if (!this.showWindow)
            {
                this.firstRunStuff.RepairAnyMissingPathsAndDefaultProject();
            }

            // Goes through the property setter, so the change is announced and CanContinue is
            // recomputed from the new path.
            this.ContentFolderParentLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var txt = new StringBuilder();

            // The resource string's format placeholder receives the product's default content
            // folder name. The AppendLine after it ends that first line.
            txt.AppendFormat(ApplicationLayerResource.FRVM_Please_choose_a_location_for_your_folder_Message,
                this.productSettings.DefaultContentFolderName);

            txt.AppendLine();

            txt.AppendLine(ApplicationLayerResource.FRVM_This_folder_will_be_created_Message);

            this.ChooseContentFolderLocationMessage = txt.ToString();

            builtUp = true;
        }

        public void OnTearingDown()
        {
        }

        #endregion
    }
}
