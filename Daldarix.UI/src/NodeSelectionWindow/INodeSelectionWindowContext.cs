/*
 * Groups the view, view controller, window, window controller and view model of the node selection
 * window into one context. It also serves as a hierarchical context, a service provider and a
 * disposable object.
 */
using System;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.UI.NodeSelectionWindow;

[Obfuscation(Exclude = true)]
public interface INodeSelectionWindowContext : IHierarchicalContext, IContext, IServiceProvider, IDisposable
{
	NodeSelectionView NodeSelectionView { get; }

	NodeSelectionViewController NodeSelectionViewController { get; }

	NodeSelectionWindow NodeSelectionWindow { get; }

	NodeSelectionWindowController NodeSelectionWindowController { get; }

	NodeSelectionViewModel NodeSelectionViewModel { get; }
}
