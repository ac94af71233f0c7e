/*
 * Declares an ObservableCollection that also implements ICountableEnumerable, and an event payload
 * describing a pending property change.
 */
using System;
using System.Collections.ObjectModel;
using JetBrains.Annotations;

namespace Daldarix.Common.Interfaces;

[global::System.Reflection.Obfuscation(Exclude = true)]
public class CountableObservableCollection<T> : ObservableCollection<T>, ICountableEnumerable<T>
{
	public CountableObservableCollection() { }
}

/// <summary>
/// PropertyName and OldValue are fixed at construction; NewValue alone has a setter, so a handler
/// can replace it and any later reader of the same instance sees the replacement.
/// </summary>
public class ValueChangingEventArgs<T> : EventArgs
{
	private readonly string propertyName;
	private readonly T      oldValue;
	private          T      newValue;
	public ValueChangingEventArgs(string propertyName, T oldValue, T newValue)
	{
		this.propertyName = propertyName;
		this.oldValue     = oldValue;
		this.newValue     = newValue;
	}

	public string PropertyName
	{
		get { return propertyName; }
	}

	public T OldValue
	{
		get { return oldValue; }
	}

	public T NewValue
	{
		get { return newValue; }
		set { newValue = value; }
	}
}
