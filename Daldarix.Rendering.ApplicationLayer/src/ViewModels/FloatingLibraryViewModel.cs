/*
 * Holds the services the floating library panel works with, passed into the constructor and
 * exposed to callers as read-only fields, plus two plain public fields for the panel's state.
 * Because it derives from BaseViewModel it can raise PropertyChanged, but assigning webLibraries
 * or ShowMaterials raises nothing by itself, so code that changes them must call
 * RaisePropertyChanged for a bound view to see the change.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	using System.Collections.ObjectModel;
	using System.Threading.Tasks;
	using System.Windows.Threading;

	using Daldarix.Common.Interfaces.System;
	using Daldarix.Common.Interfaces.Threading;
	using Daldarix.Common.Interfaces.UI;
	using Daldarix.Common.Interfaces.ViewModels;
	using Daldarix.Presentation.BasicControls;

	using Task = System.Threading.Tasks.Task;

	/// <summary>
	/// Gives the floating library panel its services as public read-only fields, set once in the
	/// constructor and never replaced.
	/// </summary>
	public class FloatingLibraryViewModel : BaseViewModel
	{
        public readonly IUserFolders userFolders;
        public readonly IUserApplicationDataFolders userApplicationDataFolders;
        public readonly IUserSettings userSettings;
        public readonly ILibraryFileTypesProvider libraryFileTypesProvider;
        public readonly ILongJobManager longJobManager;
        public readonly INotifications notifications;

        #region Constructors and Destructors

        /// <summary>
        /// Each argument is stored as given with no null check, so a null service only fails later,
        /// where a caller uses that field.
        /// </summary>
        public FloatingLibraryViewModel(
            IUserFolders userFolders,
            IUserApplicationDataFolders userApplicationDataFolders,
            IUserSettings userSettings,
            ILibraryFileTypesProvider libraryFileTypesProvider, 
            ILongJobManager longJobManager,
            INotifications notifications)
		{
		    this.userFolders = userFolders;
		    this.userApplicationDataFolders = userApplicationDataFolders;
		    this.userSettings = userSettings;
		    this.libraryFileTypesProvider = libraryFileTypesProvider;
		    this.longJobManager = longJobManager;
		    this.notifications = notifications;
					

		}

		#endregion Constructors and Destructors

		#region Public Properties

        /// <summary>
        /// These are plain fields without change notification. webLibraries stays null until
        /// something assigns it.
        /// </summary>
        public ObservableCollection<WebLibraryViewModel> webLibraries;
        /// <summary>
        /// Starts as false until a caller assigns it.
        /// </summary>
        public bool ShowMaterials;


		#endregion Public Properties
	}
}
