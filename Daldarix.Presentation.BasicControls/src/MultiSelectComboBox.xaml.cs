/*
 * Implements a user control whose Text summarizes an items collection and refreshes whenever the
 * collection or one of its items changes. Setting ItemsSource swaps the cached IList, moves the
 * CollectionChanged subscription and each item's PropertyChanged subscription from the old list to
 * the new one, and then calls SetText. SetText takes the text from the ItemsSource object's own
 * ToString and falls back to DefaultText when that is null or empty. The select-all and
 * select-none commands are exposed as properties for the owner to supply, and the drop-down closes
 * again as soon as it opens on an empty list.
 */
using Daldarix.LocalizationResources.CommonResources;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// MultiSelectComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class MultiSelectComboBox : UserControl
    {
        /// <summary>
        /// Cached copy of ItemsSource as IList; it is null when the source is null or not an IList,
        /// and then no events are hooked.
        /// </summary>
        private IList internalItemsSource;

        #region ItemsSource
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
            typeof(object), typeof(MultiSelectComboBox),
            new PropertyMetadata(null,
                    OnItemsSourcePropertyChanged)
        );

        private static void OnItemsSourcePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MultiSelectComboBox)d).OnItemsSourcePropertyChanged(e);
        }

        private void OnItemsSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Unhooks the previous list and its items first, so a replaced collection no longer
            // refreshes Text.
            if (internalItemsSource != null)
            {
                if (internalItemsSource is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)internalItemsSource).CollectionChanged -= OnItemsSourceCollectionChanged;
                }

                // OfType skips items that do not implement INotifyPropertyChanged, including null
                // entries.
                foreach (INotifyPropertyChanged item in internalItemsSource.OfType<INotifyPropertyChanged>())
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                }
            }

            internalItemsSource = args.NewValue as IList;

            if (internalItemsSource != null)
            {
                if (internalItemsSource is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)internalItemsSource).CollectionChanged += OnItemsSourceCollectionChanged;
                }

                foreach (INotifyPropertyChanged item in internalItemsSource.OfType<INotifyPropertyChanged>())
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                }
            }

            SetText();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove adjust item subscriptions and refresh Text; Replace, Move and
            // Reset leave both unchanged.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (INotifyPropertyChanged item in e.NewItems.OfType<INotifyPropertyChanged>())
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                }

                SetText();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (INotifyPropertyChanged item in e.OldItems.OfType<INotifyPropertyChanged>())
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                }

                SetText();
            }
        }

        /// <summary>
        /// Any property change on any item recomputes Text, whatever the property.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetText();
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        #endregion ItemsSource

        #region Text

        /// <summary>
        /// Written by SetText, so a value set from outside is overwritten on the next refresh.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Final text of the combo, concatenation of the checked items
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion Text

        #region DefaultText
        /// <summary>
        /// The default comes from the localized resource CommonResource.C_None.
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText",
            typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata(CommonResource.C_None));

        /// <summary>
        /// Default text of the combo When no items are checked
        /// </summary>
        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set
            {
                // SetText runs only from this CLR setter; a binding or style sets the dependency
                // property directly and leaves Text as it is until the next refresh.
                SetValue(DefaultTextProperty, value);
                SetText();
            }
        }
        #endregion DefaultText

        #region ShowSelectAllNone
        public static readonly DependencyProperty ShowSelectAllNoneProperty = DependencyProperty.Register("ShowSelectAllNone",
            typeof(bool), typeof(MultiSelectComboBox),
            new PropertyMetadata(true));

        /// <summary>
        /// Whether the select all/none options are shown
        /// </summary>
        public bool ShowSelectAllNone
        {
            get { return (bool)GetValue(ShowSelectAllNoneProperty); }
            set { SetValue(ShowSelectAllNoneProperty, value); }
        }
        #endregion ShowSelectAllNone

        #region SelectAllCommand
        public static readonly DependencyProperty SelectAllCommandProperty = DependencyProperty.Register("SelectAllCommand",
            typeof(ICommand), typeof(MultiSelectComboBox),
            new PropertyMetadata(null));

        /// <summary>
        /// Select All items in Combobox
        /// </summary>
        public ICommand SelectAllCommand
        {
            get { return (ICommand)GetValue(SelectAllCommandProperty); }
            set { SetValue(SelectAllCommandProperty, value); }
        }

        #endregion SelectAllCommand

        #region SelectNoneCommand
        public static readonly DependencyProperty SelectNoneCommandProperty = DependencyProperty.Register("SelectNoneCommand",
            typeof(ICommand), typeof(MultiSelectComboBox),
            new PropertyMetadata(null));

        /// <summary>
        /// Deselect All items in Combobox
        /// </summary>
        public ICommand SelectNoneCommand
        {
            get { return (ICommand)GetValue(SelectNoneCommandProperty); }
            set { SetValue(SelectNoneCommandProperty, value); }
        }

        #endregion SelectNoneCommand

        public MultiSelectComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Example: a null source, or one whose ToString returns an empty string, gives Text equal
        /// to DefaultText.
        /// </summary>
        private void SetText()
        {
            // Check if current ItemsSource non-null
            Text = this.ItemsSource != null ? ItemsSource.ToString() : DefaultText;
            if (string.IsNullOrEmpty(Text))
            {
                Text = DefaultText;
            }
        }

        private void OnDropDownOpened(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                // An empty list closes the drop-down right away; a null or non-IList source leaves
                // it open.
                if (internalItemsSource != null && internalItemsSource.Count < 1)
                { cb.IsDropDownOpen = false; }
            }
        }

    }
}
