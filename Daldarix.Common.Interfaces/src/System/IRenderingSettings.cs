namespace Daldarix.Common.Interfaces.System;

public interface IRenderingSettings
{
	/// <summary>
	///     Gets the maximum render size supported by the custom rendering preferences.
	/// </summary>
	int MaximumRenderSize { get; }

	/// <summary>
	///     Determines whether trial watermark should be rendered.
	/// </summary>
	bool ApplyTrialWatermark { get; }

	/// <summary>
	///     Determines whether prerelease watermark should be rendered
	/// </summary>
	bool ApplyPrereleaseWatermark { get; }

	/// <summary>
	///     The number of GPU based features that are being licensed.
	/// </summary>
	int GpuLicenseCount { get; }

	/// <summary>
	/// Both of these are nullable and settable, so they may be empty until an owner assigns them,
	/// and callers must check for null.
	/// </summary>
	IUserSettings? UserSettings { get; set; }

	ISharedApplicationSettings? SharedApplicationSettings { get; set; }
}
