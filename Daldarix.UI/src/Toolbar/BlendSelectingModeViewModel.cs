/*
 * Holds a selecting mode's name, its SelectingModes value and whether manipulation is allowed, all
 * as freely settable properties.
 */
using System.Reflection;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.UI.Toolbar
{
	[Obfuscation(Exclude = true)]
	public class BlendSelectingModeViewModel : ISelectingModeViewModel
	{
		public string Name { get; set; }
		public SelectingModes Mode { get; set; }
		public bool AllowsManipulate { get; set; }
	}
}
