/*
 * Splits an editing flag into a read-only view and a writable one. The writable interface
 * redeclares IsEditing with new to add a setter.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.UI
{
	[Obfuscation(Exclude = true)]
	public interface IInterfaceEditingState : INotifyPropertyChanged
	{
		bool IsEditing { get; }
	}

	[Obfuscation(Exclude = true)]
	public interface IInterfaceEditingStateWrite : IInterfaceEditingState, INotifyPropertyChanged
	{
		new bool IsEditing { get; set; }
	}
}
