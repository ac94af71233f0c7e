/*
 * Exposes one settable absolute-mode flag that reports changes through PropertyChanged.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.DataModel.Manipulate
{
	[Obfuscation(Exclude = true)]
	public interface IManipulatePositionMode : INotifyPropertyChanged
	{
		bool AbsoluteMode { get; set; }
	}
}
