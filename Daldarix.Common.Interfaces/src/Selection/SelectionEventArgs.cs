/*
 * Selection-change event payloads: a memberless non-generic base and a generic form holding the
 * select type, the removed and added items, and whether a double click caused the change. Empty is
 * one shared instance per TYPE with SelectTypes.Invalid and null collections.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Selection;

public class SelectionEventArgs : EventArgs
{
}

public class SelectionEventArgs<TYPE> : SelectionEventArgs
{
	private readonly SelectTypes selectType;
	private static readonly SelectionEventArgs<TYPE> empty = new SelectionEventArgs<TYPE>(SelectTypes.Invalid, null, null);
	private readonly bool doubleClicked;

	public ICollection<TYPE> WhatWasAdded;
	public ICollection<TYPE> WhatWasRemoved;

	/// <summary>
	/// Removed items come before added ones in the parameter order, unlike the field order.
	/// </summary>
	public SelectionEventArgs(SelectTypes type, ICollection<TYPE> deltaRemoved, ICollection<TYPE> deltaAdded)
	{
		selectType = type;
		WhatWasAdded = deltaAdded;
		WhatWasRemoved = deltaRemoved;
		doubleClicked = false;
	}

	public SelectionEventArgs(SelectTypes type, ICollection<TYPE> deltaRemoved, ICollection<TYPE> deltaAdded, bool doubleClicked)
	{
		selectType = type;
		WhatWasAdded = deltaAdded;
		WhatWasRemoved = deltaRemoved;
		this.doubleClicked = doubleClicked;
	}

	public SelectTypes SelectType
	{
		get
		{
			return selectType;
		}
	}

	public static SelectionEventArgs<TYPE> Empty
	{
		get
		{
			return empty;
		}
	}

	/// <summary>
	/// The selection came from a double click
	/// </summary>
	public bool DoubleClicked
	{
		get
		{
			return doubleClicked;
		}
	}
}
