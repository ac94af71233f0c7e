/*
 * Defines the queue application's routed UI commands as static readonly fields, so one instance of
 * each command is shared. Each command is built from localized display text from QueueResource, a
 * name string and QueueCommands as its owner type.
 */
using System.Reflection;
using System.Windows.Input;

using Daldarix.LocalizationResources.QueueResources;

namespace Daldarix.Queue.UI;


/// <summary>
/// All user interface commands for the queue application are defined here
/// </summary>
[Obfuscation(Exclude = true)]
public class QueueCommands
{
	/// <summary>
	/// The second argument is the command's name and matches the field name, so each command can be
	/// told apart by name.
	/// </summary>
	public static readonly RoutedUICommand AddProject = new RoutedUICommand(QueueResource.QueueCommands_Add_Project_Command, "AddProject", typeof(QueueCommands));

	public static readonly RoutedUICommand EditRenderJob = new RoutedUICommand(QueueResource.QueueCommands_Edit_Render_Job_Command, "EditRenderJob", typeof(QueueCommands));
	public static readonly RoutedUICommand MoveRenderJobToLocal = new RoutedUICommand(QueueResource.QueueCommands_Move_Render_Job_to_Local_Command, "MoveRenderJobToLocal", typeof(QueueCommands));
	public static readonly RoutedUICommand MoveRenderJobToRemote = new RoutedUICommand(QueueResource.QueueCommands_Move_Render_Job_to_Remote_Command, "MoveRenderJobToRemote", typeof(QueueCommands));
}
