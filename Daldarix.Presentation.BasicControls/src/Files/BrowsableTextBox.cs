/*
 * A templated control that pairs a path text box with a browse button. Path is the two-way bound
 * value: changes to it are copied into the template's text box, and edits in the box are copied
 * back. There is no loop, because setting an equal value raises neither the property callback nor
 * TextChanged. The button runs a bound Command if one is set; otherwise it opens a folder or file
 * picker seeded with Path and stores the choice. After each path change or resize, a read-only
 * text box is scrolled to its start or end according to DefaultScrollToEnd.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Daldarix.Presentation.BasicControls.FolderBrowser;

namespace Daldarix.Presentation.BasicControls.Files
{
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class BrowsableTextBox : Control
    {
        private Button browseButton;
        private TextBox _pathTextBox;
        /// <summary>
        /// Looked up lazily and cached only once found, because GetTemplateChild returns null until
        /// the template has been applied.
        /// </summary>
        private TextBox pathTextBox
        {
            get
            {
                if (_pathTextBox == null)
                {
                    _pathTextBox = this.GetTemplateChild("PART_TextBox") as TextBox;
                }
                return _pathTextBox;
            }
        }
        /// <summary>
        /// The text box's inner ScrollViewer. It is found by name in the box's own template on the
        /// first scroll and then cached.
        /// </summary>
        private ScrollViewer pathTextBoxScrollViewer;

        /// <summary>
        /// Binds two-way by default, so text box edits reach the bound source without declaring
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(BrowsableTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPathPropertyChanged));

        public static readonly DependencyProperty IsFolderProperty =
            DependencyProperty.Register("IsFolder", typeof(bool), typeof(BrowsableTextBox),
            new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true. The scroll helpers check the inner TextBox.IsReadOnly, not this
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsReadonlyProperty =
            DependencyProperty.Register("IsReadonly", typeof(bool), typeof(BrowsableTextBox),
            new PropertyMetadata(true));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(BrowsableTextBox),
            new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(BrowsableTextBox),
            new PropertyMetadata(null));

        public static readonly DependencyProperty DefaultScrollToEndProperty =
            DependencyProperty.Register("DefaultScrollToEnd", typeof(bool), typeof(BrowsableTextBox),
            new PropertyMetadata(false));

        static BrowsableTextBox()
        {
            // Makes the control use the default style keyed to its own type in theme resources,
            // which supplies the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BrowsableTextBox), new FrameworkPropertyMetadata(typeof(BrowsableTextBox)));
        }

        /// <summary>
        /// The static callback forwards to the instance overload, which does the work.
        /// </summary>
        private static void OnPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowsableTextBox).OnPathPropertyChanged(e);
        }

        private void OnPathPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied there is no box to update; OnApplyTemplate copies
            // Path into it later.
            if (pathTextBox != null)
            {
                pathTextBox.Text = (string)e.NewValue;
            }
            ScrollTextBox();
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public bool IsFolder
        {
            get { return (bool)GetValue(IsFolderProperty); }
            set { SetValue(IsFolderProperty, value); }
        }

        public bool IsReadonly
        {
            get { return (bool)GetValue(IsReadonlyProperty); }
            set { SetValue(IsReadonlyProperty, value); }
        }

        public bool DefaultScrollToEnd
        {
            get { return (bool)GetValue(DefaultScrollToEndProperty); }
            set { SetValue(DefaultScrollToEndProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            browseButton = this.GetTemplateChild("PART_Button") as Button;
            if (browseButton != null)
            {
                browseButton.Click += BrowseButtonOnClick;
            }

            if (pathTextBox != null)
            {
                // Copied before TextChanged is subscribed, so this initial fill does not write
                // back to Path.
                pathTextBox.Text = Path;
                // A resize changes how much of the path fits, so the scroll position is applied
                // again.
                pathTextBox.SizeChanged += (s, e) => ScrollTextBox();
                pathTextBox.TextChanged += OnTextChanged;
            }

            ScrollTextBox();
        }

        private void BrowseButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (Command != null)
            {
                // Without a CommandParameter, the click's RoutedEventArgs is passed instead. When
                // a Command is set the dialogs are skipped, even if CanExecute returns false.
                if (Command.CanExecute(CommandParameter ?? e))
                {
                    Command.Execute(CommandParameter ?? e);
                }
                return;
            }

            if (IsFolder)
            {
                var dlg = new WpfFolderBrowserDialog
                {
                    SelectedPath = Path
                };

                var window = Window.GetWindow(this);
                var result = dlg.ShowDialog(window);

                // ShowDialog returns a nullable bool. Anything but true, including null, counts as
                // cancel and leaves Path unchanged.
                if (result != true)
                {
                    return;
                }

                Path = dlg.SelectedPath;
            }
            else
            {
                // A single-file picker that starts from the current Path as its file name.
                var dlg = new OpenFileDialog
                {
                    Multiselect = false,
                    FileName = Path
                };

                var window = Window.GetWindow(this);
                var result = dlg.ShowDialog(window);

                if (result != true)
                {
                    return;
                }

                Path = dlg.FileName;
            }
        }

        private void ScrollTextBox()
        {
            if (DefaultScrollToEnd)
            {
                ScrollTextBoxToEnd();
            }
            else
            {
                ScrollTextBoxToStart();
            }
        }

        private void ScrollTextBoxToStart()
        {
            // Scrolls only when there is text and the inner box is read-only; an editable box is
            // left where it is.
            if (pathTextBox != null && !String.IsNullOrEmpty(Path) && pathTextBox.IsReadOnly)
            {
                if (pathTextBoxScrollViewer == null)
                {
                    // ApplyTemplate makes sure the box's template exists so PART_ContentHost can
                    // be found. If no ScrollViewer is found, the cache stays null and the lookup
                    // repeats on the next call.
                    pathTextBox.ApplyTemplate();
                    pathTextBoxScrollViewer = pathTextBox.Template.FindName("PART_ContentHost", pathTextBox) as ScrollViewer;
                }
                if (pathTextBoxScrollViewer != null)
                {
                    pathTextBoxScrollViewer.ScrollToLeftEnd();
                }
            }
        }

        private void ScrollTextBoxToEnd()
        {
            if (pathTextBox != null && !String.IsNullOrEmpty(Path) && pathTextBox.IsReadOnly)
            {
                if (pathTextBoxScrollViewer == null)
                {
                    pathTextBox.ApplyTemplate();
                    pathTextBoxScrollViewer = pathTextBox.Template.FindName("PART_ContentHost", pathTextBox) as ScrollViewer;
                }
                if (pathTextBoxScrollViewer != null)
                {
                    // Scrolling to the right end shows the tail of a long path, such as the file
                    // name.
                    pathTextBoxScrollViewer.ScrollToRightEnd();
                }
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit updates Path. The resulting callback writes back an equal string, which
            // raises no TextChanged, and then scrolls again.
            Path = pathTextBox.Text;
        }
    }
}
