using System;

using Daldarix.Common.Interfaces.Offline;

namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	/// <summary>
	/// A set of read-only Settings for the Render Rasterization module that darkside uses to drive the raytrace.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IOutputSettings
	{
		#region Render Options

		/// <summary>
		/// Chooses which of the limits below ends refinement.
		/// </summary>
		RefineUntils RefineUntil { get; }
		TimeSpan TimeSpan { get; }
		double QualityConstraint { get; }
		int FrameCount { get; }
		#endregion
	}

	/// <summary>
	/// Allows output settings to be written in addition to their mere display.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IOutputSettingsWrite : IOutputSettings
	{
		/// <summary>
		/// Redeclared with setters over the read-only members.
		/// </summary>
		new RefineUntils RefineUntil { get; set; }
		new TimeSpan TimeSpan { get; set; }
		new double QualityConstraint { get; set; }
		new int FrameCount { get; set; }
	}
}
