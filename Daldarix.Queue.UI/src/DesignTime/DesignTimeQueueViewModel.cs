#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

using Daldarix.Cloud.Common;
using Daldarix.RenderOutputSettings.Settings;
using Daldarix.Presentation.BasicControls;

#endregion

namespace Daldarix.Queue.UI.DesignTime;

using Common.Interfaces.Raytrace;

#if DEBUG

/// <summary>
/// Used by designers to show our UI controls with sample data.
/// </summary>
[Obfuscation(Exclude = true)]
public class DesignTimeQueueViewModel
{
	public DesignTimeQueueViewModel()
	{
		var renderOutputSettings = new RenderOutputSettings.Settings.RenderOutputSettings()
		{
			ProjectName = "Test Project",
		};
		renderOutputSettings.SizeSettings.ReferenceWidthPixels = renderOutputSettings.SizeSettings.ReferenceHeightPixels = 1000;
		var sampleConfig = new RenderDeviceConfiguration();
		var dummy = new JobInfo("Mock UserName", "Mock Project Name", Guid.Empty, renderOutputSettings, sampleConfig);

		RenderJobs = new ObservableCollection<DesignTimeRenderJobViewModel>
		{
			new(dummy),
			new(dummy),
			new(dummy),
			new(dummy),
			new(dummy),
		};

		CurrentJob = RenderJobs.First();
		QueueStatus = "Idle";
		OverallProgress = 0.0;
		PauseQueueCommand = new DesignTimeCommand<string>("Pause Queue");
	}

	public DesignTimeRenderJobViewModel SelectedJob { get; set; }
	public DesignTimeRenderJobViewModel CurrentJob { get; set; }
	public ObservableCollection<DesignTimeRenderJobViewModel> RenderJobs { get; private set; }
	public object CurrentQueueFilter { get; set; }
	public bool EnableQueueEditing { get; set; }
	public object RenderJobsView { get; set; }



	public string QueueStatus { get; set; }
	public double OverallProgress { get; set; }
	public object PauseQueueCommand { get; set; }
	public ICommand ClearCompletedCommand { get; set; }
	public ICommand ClearFailedCommand { get; set; }
	public ICommand ShowOptionsCommand { get; set; }
	public ICommand ApplicationExitCommand { get; set; }
}

#endif
