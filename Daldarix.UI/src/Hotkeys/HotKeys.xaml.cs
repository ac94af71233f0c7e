using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Editors;

namespace Daldarix.UI.Hotkeys
{
	/// <summary>
	/// Interaction logic for Hotkeys.xaml
	/// </summary>
	public partial class HotKeys : WindowBase
	{
		/// <summary>
		///   Identifies the <see cref="EnableEditItemCommand" />
		///   dependency property.
		/// </summary>
		/// <returns>
		///   The identifier for the <see cref="EnableEditItemCommand" /> dependency property.
		/// </returns>
		public static readonly DependencyProperty EnableEditItemCommandProperty =
		  DependencyProperty.Register("EnableEditItemCommand",
									  typeof(ICommand),
									  typeof(ListView),
									  new PropertyMetadata(null));

		/// <summary>
		/// Initializes a new instance of the <see cref="HotKeys" /> class.
		/// </summary>
		public HotKeys()
		{
			InitializeComponent();
		}

		/// <summary>
		///   Gets or sets the command which will be invoked when EnableEditItemCommand gesture is
		///   detected.
		/// </summary>
		/// <returns>
		///   The EnableEditItemCommand command associated. This can be null.
		/// </returns>
		public ICommand EnableEditItemCommand
		{
			get { return (ICommand)GetValue(EnableEditItemCommandProperty);}
			set { SetValue(EnableEditItemCommandProperty, value); }
		}

		/// <summary>
		/// Walks the whole visual subtree depth-first and returns every HotKeyEditableTextBlock,
		/// including nested ones.
		/// </summary>
		public List<HotKeyEditableTextBlock> AllChildren(DependencyObject parent)
		{
			var list = new List<HotKeyEditableTextBlock>();
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child is HotKeyEditableTextBlock)
				{
					list.Add(child as HotKeyEditableTextBlock);
				}

				list.AddRange(this.AllChildren(child));
			}

			return list;
		}

		#region Private Methods

		private HotKeyEditableTextBlock GetSelectedEditableTextBlock()
		{
			// Returns null when the selected item has no generated container, such as when nothing
			// is selected or the row is virtualized away.
			var item = this.list1.ItemContainerGenerator.ContainerFromItem(list1.SelectedItem);
			if (item == null)
			{
				return null;
			}

			var editableTextBlocks = AllChildren(item);
			var name = "HotkeyEditableTextBlock";
			// First throws when the row template holds no block with this name, which must match
			// the x:Name in the DataTemplate.
			return editableTextBlocks.First(c => c.Name == name);
		}

		#endregion Private Methods

		private void Listviewgrid_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only a double click begins editing; single clicks fall through to normal list
			// selection.
			if (e.ClickCount == 2)
			{
				GetSelectedEditableTextBlock()?.PART_DisplayBlock_MouseDown(sender, e);
			}
		}

		private void Listviewgrid_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			GetSelectedEditableTextBlock()?.PART_DisplayBlock_MouseUp(sender, e);
		}

		private void Listviewgrid_OnLostFocus(object sender, RoutedEventArgs e)
		{
			GetSelectedEditableTextBlock()?.StopEditing();
		}

		private void List_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			EnableEditItemCommand?.Execute(sender);
		}

		private void MenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			// Like the mouse handlers this does nothing unless a selected row has a generated
			// container. Down then up replays a click to enter edit mode.
			HotKeyEditableTextBlock control = GetSelectedEditableTextBlock();
			control?.PART_DisplayBlock_MouseDown(sender, null);
			control?.PART_DisplayBlock_MouseUp(sender, null);
        }
	}
}
