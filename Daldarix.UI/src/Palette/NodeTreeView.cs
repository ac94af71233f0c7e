/*
 * Shows a tree of view-model nodes whose child items are built lazily, and keeps one current node
 * in step with the tree's selection. FillTree adds an item for each root in ItemsSource, and
 * ExpandItem later replaces an item's placeholder with real child items, recording each in
 * nodeDictionary. Setting CurrentNode, directly or through the first entry of SelectedItems,
 * selects and scrolls to the matching item, expanding branches above it through RecurseAndExpand
 * when needed, and then raises CurrentNodeChanged. Once the control has loaded, picking an item in
 * the tree writes its node back to CurrentNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.UI.Palette
{
	/// <summary>
	///     Interaction logic for NodeTreeView.xaml
	/// </summary>
	public partial class NodeTreeView
	{
		/// <summary>
		/// Holds the item built for each node: roots plus children of branches already expanded.
		/// FillTree empties it whenever the tree is rebuilt.
		/// </summary>
		private readonly Dictionary<IBaseDataModelViewModel, TreeViewItem> nodeDictionary = new Dictionary<IBaseDataModelViewModel, TreeViewItem>();

		/// <summary>
		/// Placeholder child that gives an item an expander before its children exist; ExpandItem
		/// finds it by reference.
		/// </summary>
		private static readonly object dummyObject = new object();

		public static readonly DependencyProperty CurrentNodeProperty =
			DependencyProperty.Register("CurrentNode", typeof(IBaseDataModelViewModel), typeof(NodeTreeView),
				new PropertyMetadata(null, CurrentNodeChange));

		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(NodeTreeView),
				new PropertyMetadata(null, ItemsSourceChange));

		public static readonly DependencyProperty SelectedItemsProperty =
			DependencyProperty.Register("SelectedItems", typeof(IEnumerable), typeof(NodeTreeView),
				new PropertyMetadata(null, SelectedItemsPropertyChange));

		public NodeTreeView()
		{
			InitializeComponent();

			Loaded += UserControlLoaded;
			// Builds the tree from whatever ItemsSource holds now; ItemsSourceChange rebuilds it
			// whenever the source is replaced.
			FillTree();
		}

		public IBaseDataModelViewModel CurrentNode
		{
			get => (IBaseDataModelViewModel)GetValue(CurrentNodeProperty);
			set => SetValue(CurrentNodeProperty, value);
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		private static void SelectedItemsPropertyChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is not NodeTreeView nodeTreeView)
			{
				return;
			}

			// Only the first entry is used, so a selection of three nodes makes the first one
			// current. A null or empty value leaves CurrentNode unchanged, and a first entry that
			// is not a node sets it to null.
			if (e.NewValue is IEnumerable enumerable)
			{
				foreach (var item in enumerable)
				{
					nodeTreeView.CurrentNode = item as IBaseDataModelViewModel;
					break;
				}
			}
		}

		public IEnumerable SelectedItems
		{
			get => (IEnumerable)GetValue(SelectedItemsProperty);
			set => SetValue(SelectedItemsProperty, value);
		}

		private static void ItemsSourceChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is not NodeTreeView nodeTreeView)
			{
				return;
			}

			nodeTreeView.FillTree();
		}

		private static void CurrentNodeChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var treeView = (NodeTreeView)o;
			// A null value selects nothing and raises no event.
			if (e.NewValue is IBaseDataModelViewModel node)
			{
				treeView.SetCurrentNode(node);
			}
		}

		public event EventHandler CurrentNodeChanged;

		private void SetCurrentNode(IBaseDataModelViewModel node)
		{
			// Only roots and children of branches already expanded are in nodeDictionary; for any
			// other node the branches above it are expanded first. A node in no branch throws.
			if (nodeDictionary.ContainsKey(node))
			{
				var treeViewItem = nodeDictionary[node];
				treeViewItem.IsSelected = true;
				treeViewItem.BringIntoView();
			}
			else
			{
				RecurseAndExpand(treeView.Items, node);
				if (nodeDictionary.ContainsKey(node))
				{
					var treeViewItem = nodeDictionary[node];
					treeViewItem.IsSelected = true;
					treeViewItem.BringIntoView();
				}
				else
				{
					throw new Exception("RecurseAndExpand didn't work");
				}
			}

			CurrentNodeChanged?.Invoke(this, EventArgs.Empty);
		}

		private bool RecurseAndExpand(ItemCollection items, IBaseDataModelViewModel node)
		{
			foreach (var entry in items)
			{
				// Follows only the first item whose subtree holds the node, so at most one branch
				// is opened on each level.
				if (entry is TreeViewItem item && item.Tag is IBaseDataModelViewModel parent && IsBelow(parent, node))
				{
					// Builds the children before IsExpanded is set, so the recursion below sees
					// them; ExpandItem does nothing for an item that is already built.
					ExpandItem(item);
					item.IsExpanded = true;
					// Example: for root A > B > C, searching for C expands A, which adds B, then
					// expands B, which adds C and ends the search.
					return nodeDictionary.ContainsKey(node) || RecurseAndExpand(item.Items, node);
				}
			}

			return false;
		}

		/// <summary>
		/// Searches the whole subtree depth-first with Equals, and the search is repeated on every
		/// level RecurseAndExpand descends.
		/// </summary>
		private static bool IsBelow(IBaseDataModelViewModel parent, IBaseDataModelViewModel node)
		{
			foreach (var child in parent.Children)
			{
				if (Equals(child, node) || IsBelow(child, node))
				{
					return true;
				}
			}

			return false;
		}

		private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (treeView.SelectedItem is not TreeViewItem selectedItem)
			{
				return;
			}

			CurrentNode = selectedItem.Tag as IBaseDataModelViewModel;
		}

		private void UserControlLoaded(object sender, RoutedEventArgs e)
		{
			treeView.SelectedItemChanged += TreeViewSelectedItemChanged;
		}

		private static bool HasSubfolders(IBaseDataModelViewModel node)
		{
			return node.Children.Count > 0;
		}

		private TreeViewItem CreateItem(IBaseDataModelViewModel node)
		{
			var item = new TreeViewItem
			{
				Header = node,
				Tag = node
			};
			if (HasSubfolders(node))
			{
				item.Items.Add(dummyObject);
				item.Expanded += ItemExpanded;
			}

			return item;
		}

		private void ItemExpanded(object sender, RoutedEventArgs e)
		{
			var item = (TreeViewItem)sender;
			ExpandItem(item);
			// The routed Expanded event is marked handled so ancestor items do not handle it
			// again.
			e.Handled = true;
		}

		private void ExpandItem(TreeViewItem item)
		{
			// Children are built only once, so an expanded branch keeps its items even if the
			// node's children change later.
			if (item.Items.Count == 1 && item.Items[0] == dummyObject)
			{
				item.Items.Clear();
				if (item.Tag is IBaseDataModelViewModel)
				{
					var mvm = (IBaseDataModelViewModel)item.Tag;
					foreach (var folder in mvm.Children)
					{
						var subItem = CreateItem(folder);
						item.Items.Add(subItem);
						// A node reached through two parents gets an item under each, but only the
						// first one built is recorded.
						if (!nodeDictionary.ContainsKey(folder))
						{
							nodeDictionary.Add(folder, subItem);
						}
					}
				}
			}
		}

		private void FillTree()
		{
			treeView.Items.Clear();
			nodeDictionary.Clear();

			if (ItemsSource == null)
			{
				return;
			}
			
			foreach (var root in ItemsSource)
			{
				if (root is IBaseDataModelViewModel baseDataModelViewModel)
				{
					var item = CreateItem(baseDataModelViewModel);
					treeView.Items.Add(item);
					// Add throws if ItemsSource lists the same node twice.
					nodeDictionary.Add(baseDataModelViewModel, item);
					// Expanding a root fires ItemExpanded, which builds its first level of
					// children. Because each root is selected in turn, the last root ends up
					// selected.
					item.IsExpanded = true;
					item.IsSelected = true;
				}
			}
		}
	}
}
