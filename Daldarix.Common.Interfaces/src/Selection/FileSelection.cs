/*
 * Keeps the selected file entries in a list plus a separate primary entry. SetSelectedComponents,
 * also reached through the Selection setter, replaces the whole list, makes the first entry
 * primary, and raises SelectionChanging before and SelectionChanged after the change. Readers
 * receive copies, so callers cannot alter the stored list.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.IO;

namespace Daldarix.Common.Interfaces.Selection;

public class FileSelection : IFileSelection
{
	private readonly List<IFileInfo> selectedObjects = new List<IFileInfo>();
	private          IFileInfo       primarySelection;

	public event EventHandler<SelectionEventArgs<IFileInfo>> SelectionChanged;

	public event EventHandler<SelectionEventArgs<IFileInfo>> SelectionChanging;

	public bool GetComponentSelected(IFileInfo component)
	{
		return selectedObjects.Contains(component);
	}

	public ICollection<object> GetSelectedObjects()
	{
		List<object> result = new List<object>();

		foreach (IFileInfo fileInfo in selectedObjects)
			result.Add(fileInfo);

		return result;
	}

	public ICollection<IFileInfo> GetSelected()
	{
		return new List<IFileInfo>(selectedObjects);
	}

	/// <summary>
	/// Both events carry the shared Empty args with no added or removed items, so handlers must
	/// read GetSelected for the new state. Duplicates are kept and counted; a null collection makes
	/// AddRange throw after SelectionChanging has fired and the list was cleared.
	/// </summary>
	public void SetSelectedComponents(ICollection<IFileInfo> components)
	{
		SelectionChanging?.Invoke(this, SelectionEventArgs<IFileInfo>.Empty);
		selectedObjects.Clear();
		selectedObjects.AddRange(components);
		if (selectedObjects.Count == 0)
			primarySelection = null;
		else
			primarySelection = selectedObjects[0];
		SelectionChanged?.Invoke(this, SelectionEventArgs<IFileInfo>.Empty);
	}

	public void SetSelectedComponents(ICollection<IFileInfo> components, SelectTypes selectType)
	{
		throw new NotImplementedException();
	}

	public void SetSelectedComponents(ICollection<IFileInfo> components, SelectTypes selectType, bool internalModification)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The setter neither checks that the value is selected nor raises any event.
	/// </summary>
	public IFileInfo PrimarySelection
	{
		get
		{
			return primarySelection;
		}

		set
		{
			primarySelection = value;
		}
	}

	public int SelectionCount
	{
		get
		{
			return selectedObjects.Count;
		}
	}

	public bool Toggle(IFileInfo what)
	{
		throw new NotImplementedException();
	}

	public ICollection<IFileInfo> Selection
	{
		get { return new List<IFileInfo>(selectedObjects); }
		set { SetSelectedComponents(value); }
	}
}
