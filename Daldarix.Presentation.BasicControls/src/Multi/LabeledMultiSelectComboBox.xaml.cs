/*
 * Declares a labeled multi-select combo box whose items, display text, placeholder text and
 * select-all/select-none commands are dependency properties for the XAML loaded in the constructor
 * to bind to. The class only stores these values and runs no logic on them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.LocalizationResources.CommonResources;

namespace Daldarix.Presentation.BasicControls.Multi
{
    public partial class LabeledMultiSelectComboBox : LabeledControl
    {
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Casting null to PropertyChangedCallback picks the callback overload, which leaves the
        /// default at null and registers no change handler.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(LabeledMultiSelectComboBox), new PropertyMetadata((PropertyChangedCallback)null));

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        /// <summary>
        /// The localized C_None string is read once, when the type initializes, so later culture
        /// changes do not alter this default.
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText", typeof(string), typeof(LabeledMultiSelectComboBox), new PropertyMetadata(CommonResource.C_None));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Text starts empty and is separate from DefaultText; the class does not switch between
        /// the two itself.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LabeledMultiSelectComboBox), new PropertyMetadata(string.Empty));

        public bool ShowSelectAllNone
        {
            get { return (bool)GetValue(ShowSelectAllNoneProperty); }
            set { SetValue(ShowSelectAllNoneProperty, value); }
        }

        public static readonly DependencyProperty ShowSelectAllNoneProperty =
            DependencyProperty.Register("ShowSelectAllNone", typeof(bool), typeof(LabeledMultiSelectComboBox), new PropertyMetadata(true));

        public ICommand SelectAllCommand
        {
            get { return (ICommand)GetValue(SelectAllCommandProperty); }
            set { SetValue(SelectAllCommandProperty, value); }
        }

        /// <summary>
        /// Starts null, so any element bound to it has no action until a caller supplies a command;
        /// SelectNoneCommand below works the same way.
        /// </summary>
        public static readonly DependencyProperty SelectAllCommandProperty =
            DependencyProperty.Register("SelectAllCommand", typeof(ICommand), typeof(LabeledMultiSelectComboBox), new PropertyMetadata((PropertyChangedCallback)null));

        public ICommand SelectNoneCommand
        {
            get { return (ICommand)GetValue(SelectNoneCommandProperty); }
            set { SetValue(SelectNoneCommandProperty, value); }
        }

        public static readonly DependencyProperty SelectNoneCommandProperty =
            DependencyProperty.Register("SelectNoneCommand", typeof(ICommand), typeof(LabeledMultiSelectComboBox), new PropertyMetadata((PropertyChangedCallback)null));

        public LabeledMultiSelectComboBox()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
