using System;
using System.Collections.Generic;
using System.Globalization;

namespace Daldarix.Common.Interfaces.System;

/// <summary>
/// Disposable, so the owner must dispose it; unsaved changes last only until Save is called.
/// </summary>
[global::System.Reflection.Obfuscation(Exclude = true)]
public interface ISharedApplicationSettings : IDisposable
{
	string Version { get; }

	#region POWERBOOST SETTINGS

	string PowerboostServer { get; set; }

	string PowerboostUserName { get; set; }

	int PowerboostPort { get; set; }
	/// <summary>
	/// Jobs are keyed by Guid, so the same job cannot appear twice.
	/// </summary>
	Dictionary<Guid, string> QueuedJobs { get; set; }

	/// <summary>
	///     Gets and sets the relative folder to save images to.
	/// </summary>
	string ImagesFolder { get; set; }

	/// <summary>
	///     Gets and sets the relative folder to save projects to.
	/// </summary>
	string ProjectsFolder { get; set; }

	/// <summary>
	/// This is read-only, since it is the file that Save writes to and ReloadFromDisk reads from.
	/// </summary>
	string SettingsFileAbsolutePath { get; }

	#endregion POWERBOOST SETTINGS

	#region Local Render Queue

	/// <summary>
	///     Connection Port Used to communicate with the Local Render Queue from Automobile
	/// </summary>
	int LocalQueuePort { get; set; }

	#endregion Local Render Queue

	#region Material Setings

	/// <summary>
	///     Flag to tell Automobile to use legacy material mode when opening
	///     older projects.  This choice is made based on the most
	///     recent version of Automobile open for the particular release.
	///     Ideally, we'd rather just be able to create materials nodes
	///     with the default settings from the new material library.
	/// </summary>
	int LegacyMaterialMode { get; set; }

	#endregion

	#region Cleanup Settings

	/// <summary>
	///     Number of days back to start deleting files in the Temporary Images folder
	/// </summary>
	int DeleteAfterDays { get; set; }

	/// <summary>
	///     Percentage at which the Temporary Images folder files get deleted
	/// </summary>
	int DeleteBelowPercent { get; set; }

	#endregion

	bool EnableCommunity { get; }

	bool ShowWatermark { get; set; }

	void Save();

	/// <summary>
	/// Reloading replaces any values held in memory, so call Save first to keep edits.
	/// </summary>
	void ReloadFromDisk();

	#region UI Settings

	/// <summary>
	///     The user UI culture.
	/// </summary>
	CultureInfo UserUICulture { get; set; }

	/// <summary>
	///     Gets the URI for the current UI theme.
	/// </summary>
	string CurrentUITheme { get; set; }

	#endregion
}
