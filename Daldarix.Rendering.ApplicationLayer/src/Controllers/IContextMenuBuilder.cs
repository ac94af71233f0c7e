/*
 * Declares building a WPF ContextMenu for a selection passed as an untyped object. An overload
 * adds a flag for menus shown in a tree view.
 */
using System;
using System.Reflection;
using System.Windows.Controls;

namespace Daldarix.Rendering.ApplicationLayer.Controllers;

[Obfuscation(Exclude = true)]
public interface IContextMenuBuilder
{
    ContextMenu BuildContextMenuForSelection(Object selection);
    ContextMenu BuildContextMenuForSelection(Object selection, Boolean isForTreeView);
}
