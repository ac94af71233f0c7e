/*
 * Edits queue and Powerboost options that live in two stores: an ISharedApplicationSettings passed
 * in and a LocalQueueSettings built from the product settings. The constructor loads both stores
 * into backing fields through CopyDataModelToViewModel. Bound property setters then mark the model
 * modified. CopyViewModelToDataModel, run by ApplySettingsCommand or by the options window, writes
 * the values back, saves both stores and clears IsModified. The queue service state is not stored;
 * it is read and toggled through ServicesUtility.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Daldarix.Common.Base.Services;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

#endregion

namespace Daldarix.Queue.UI.ViewModels;

/// <summary>
/// View model for the UI elements of the queue options window.
/// </summary>
[Obfuscation(Exclude = true)]
public class QueueOptionsViewModel : BaseViewModel
{
	#region Fields / Constructor
	private readonly ISharedApplicationSettings sharedSettings;
	/// <summary>
	/// Created once in the constructor and used by loading, saving and the locate-directory
	/// command.
	/// </summary>
	private readonly LocalQueueSettings localQueueSettings;
	private bool isModified;
	private string powerboostServer;
	private string powerboostUserName;
	private int powerboostPort;
	private WindowsServiceState currentQueueState;
	private string queueOutputDirectory;
	private string queuePort;
	private int deleteAfterDays;
	private int deleteBelowPercent;
	private int renderTimeout;

	public QueueOptionsViewModel(ISharedApplicationSettings sharedSettings, IProductSettings productSettings)
	{
		this.sharedSettings = sharedSettings;
		ToggleQueueState = new DelegateCommand(OnToggleQueueState);

		// This must be created before CopyDataModelToViewModel runs, because that method reads the
		// local settings.
		localQueueSettings = new LocalQueueSettings(productSettings);
		CopyDataModelToViewModel();
	}
	#endregion

	#region Methods
	public void CopyViewModelToDataModel()
	{
		sharedSettings.PowerboostUserName = PowerboostUserName;
		sharedSettings.PowerboostServer = PowerboostServer;
		sharedSettings.PowerboostPort = PowerboostPort;

		// QueuePort is kept as text. If it does not parse as an int, for example null or "abc",
		// the shared settings get the port 8034 instead.
		if (int.TryParse(queuePort, out var queuePortValue) == false)
		{
			// It seems there is some issue in CopyDataModelToViewModel when it is done
			//  prior to the view being available. It seems that the bindings are TwoWay and thus,
			//  the copyback occurs with a null value, causing bad initialization.
			queuePortValue = 8034;
		}

		sharedSettings.LocalQueuePort = queuePortValue;

		localQueueSettings.QueueOutputDirectory = queueOutputDirectory;
		// The local settings receive the raw QueuePort text, not the parsed number, so text that
		// did not parse is stored here unchanged.
		localQueueSettings.QueuePort = queuePort;
		localQueueSettings.RenderTimeout = renderTimeout;
		localQueueSettings.DeleteAfterDays = deleteAfterDays;
		localQueueSettings.DeleteBelowPercent = deleteBelowPercent;

		// The delete values are written to both stores, so the two stores hold the same values
		// after a save.
		sharedSettings.DeleteAfterDays = deleteAfterDays;
		sharedSettings.DeleteBelowPercent = deleteBelowPercent;

		// Both stores are saved before the flag is cleared, so IsModified stays true if a Save
		// call throws.
		sharedSettings.Save();
		localQueueSettings.Save();

		IsModified = false;
	}

	public void CopyDataModelToViewModel()
	{
		// A null or empty name falls back to the Windows user name. Otherwise the name stored in
		// the shared settings is used.
		PowerboostUserName = sharedSettings.PowerboostUserName;
		if (string.IsNullOrEmpty(PowerboostUserName))
		{
			PowerboostUserName = Environment.UserName;
		}
		PowerboostPort = sharedSettings.PowerboostPort;
		// A stored port of 0 is treated as unset and replaced by 8034.
		if (PowerboostPort == 0)
		{
			PowerboostPort = 8034;
		}
		PowerboostServer = sharedSettings.PowerboostServer;
		// The queue values are written straight to the backing fields and skip the setters, so no
		// change notification is raised for them here.
		queueOutputDirectory = localQueueSettings.QueueOutputDirectory;
		queuePort = localQueueSettings.QueuePort;
		renderTimeout = localQueueSettings.RenderTimeout;
		deleteAfterDays = localQueueSettings.DeleteAfterDays;
		deleteBelowPercent = localQueueSettings.DeleteBelowPercent;

		// The Powerboost setters above set IsModified to true. This reset leaves a freshly loaded
		// model marked as unmodified.
		IsModified = false;
	}

	#endregion

	#region Properties

	public bool IsModified
	{
		get { return isModified; }
		set
		{
			// PropertyChanged for IsModified is raised only when the value actually changes.
			if (isModified == value)
			{
				return;
			}

			isModified = value;
			RaiseThisPropertyChanged();
		}
	}

	public string PowerboostServer
	{
		get { return powerboostServer; }
		set
		{
			if (powerboostServer == value)
			{
				return;
			}

			powerboostServer = value;
			SetModifiedAndRaiseChange();
		}
	}

	public string PowerboostUserName
	{
		get { return powerboostUserName; }
		set
		{
			if (powerboostUserName == value)
			{
				return;
			}

			powerboostUserName = value;
			SetModifiedAndRaiseChange();
		}
	}

	public int PowerboostPort
	{
		get { return powerboostPort; }
		set
		{
			if (powerboostPort == value)
			{
				return;
			}

			powerboostPort = value;
			SetModifiedAndRaiseChange();
		}
	}

	public WindowsServiceState CurrentQueueState
	{
		get 
		{
			// Every read queries the service, so the value shown is always current. The field only
			// caches the last read so the setter has something to compare against.
			currentQueueState = ServicesUtility.GetCurrentServiceState(ServicesUtility.QUEUE_SERVICE_NAME);
			return currentQueueState;
		}
		set
		{
			if (currentQueueState == value)
			{
				return;
			}

			currentQueueState = value;
			SetModifiedAndRaiseChange();
		}
	}

	public DelegateCommand ToggleQueueState { get; set; }

	public string QueueOutputDirectory
	{
		get
		{
			return queueOutputDirectory;
		}
		set
		{
			if(queueOutputDirectory == value)
			{
				return;
			}

			queueOutputDirectory = value;
			SetModifiedAndRaiseChange();
		}
	}

	public string QueuePort
	{
		get { return queuePort; }
		set
		{
			if (queuePort == value)
			{
				return;
			}

			queuePort = value;
			SetModifiedAndRaiseChange();
		}
	}

	public int DeleteAfterDays
	{
		get { return deleteAfterDays; }
		set
		{
			if (deleteAfterDays == value)
			{
				return;
			}

			deleteAfterDays = value;
			SetModifiedAndRaiseChange();
		}
	}

	public int DeleteBelowPercent
	{
		get { return deleteBelowPercent; }
		set
		{
			if (deleteBelowPercent == value)
			{
				return;
			}

			deleteBelowPercent = value;
			SetModifiedAndRaiseChange();
		}
	}

	public int RenderTimeout
	{
		get { return renderTimeout; }
		set
		{
			if (renderTimeout == value)
			{
				return;
			}

			renderTimeout = value;
			SetModifiedAndRaiseChange();
		}
	}

	public bool FullScreen => false;

	public bool PresentationMode => false;

	/// <summary>
	/// Notify modified and raise property change
	/// </summary>
	private void SetModifiedAndRaiseChange([CallerMemberName] string propertyName = "")
	{
		// The property name comes from CallerMemberName, so a call inside the QueuePort setter
		// raises PropertyChanged for "QueuePort".
		IsModified = true;
		RaisePropertyChanged(propertyName);
	}
	#endregion

	#region Commands
	private RelayCommand locateQueueOutputDirectoryCommand;

	public ICommand LocateQueueOutputDirectoryCommand
	{
		get
		{
			// The command is created on first read and reused after that.
			return locateQueueOutputDirectoryCommand ?? (locateQueueOutputDirectoryCommand = new RelayCommand(LocateQueueOutputDirectory));
			
		}
	}

	/// <summary>
	/// Locate directory to output rendered queue images
	/// </summary>
	private void LocateQueueOutputDirectory(object obj)
	{
		localQueueSettings.LocateQueueOutputDirectory();
		// Assigning through the property marks the model modified and notifies the view, but only
		// when the chosen directory differs from the current one.
		QueueOutputDirectory = localQueueSettings.QueueOutputDirectory;
	}
	
	private RelayCommand applySettingsCommand;

	public ICommand ApplySettingsCommand
	{
		get
		{
			return applySettingsCommand ?? (applySettingsCommand = new RelayCommand(SaveSettings));
		}
	}

	/// <summary>
	/// Copy current settings from the UI to the model and save them
	/// </summary>
	private void SaveSettings(object obj)
	{
		CopyViewModelToDataModel();
	}

	#endregion

	private void OnToggleQueueState()
	{
		// The state is read at the moment of the click. Any state other than Running leads to the
		// start prompt.
		if (ServicesUtility.GetCurrentServiceState(ServicesUtility.QUEUE_SERVICE_NAME) == WindowsServiceState.Running)
		{
			ServicesUtility.PromptForAdminToStopQueueService();
		}
		else
		{
			ServicesUtility.PromptForAdminToStartQueueService();
		}
		// This makes bindings re-read CurrentQueueState, whose getter queries the service again.
		RaisePropertyChanged(nameof(CurrentQueueState));
	}
}
