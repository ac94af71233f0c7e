#region Using Directives

using System;
using System.Reflection;
using System.Windows.Input;

#endregion

namespace Daldarix.Queue.UI.DesignTime;

#if DEBUG

/// <summary>
/// A command for the designer's sample data: it shows its text and does nothing when run.
/// </summary>
[Obfuscation(Exclude = true)]
public class DesignTimeCommand<T> : ICommand
{
	public DesignTimeCommand(T text)
	{
		Text = text;
	}

	public T Text { get; }

	public event EventHandler CanExecuteChanged
	{
		add { }
		remove { }
	}

	public bool CanExecute(object parameter)
	{
		return true;
	}

	public void Execute(object parameter)
	{
	}
}

#endif
