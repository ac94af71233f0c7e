/*
 * A labeled control that holds a path, a command and a command parameter as dependency properties
 * for its template to bind to. It has no behaviour of its own.
 */
using System.Windows;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled path with a browse button; the button runs Command with CommandParameter. Its
    /// parts come from its template.
    /// </summary>
    public class LabeledBrowsableTextBox : LabeledControl
    {
        /// <summary>
        /// Binds two-way by default, so a path typed or chosen in the template reaches the bound
        /// source without Mode=TwoWay. It starts as null.
        /// </summary>
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register(nameof(Path), typeof(string), typeof(LabeledBrowsableTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Has no metadata, so it starts as null and binds one-way by default, like
        /// CommandParameter.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(LabeledBrowsableTextBox));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(LabeledBrowsableTextBox));

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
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
    }
}
