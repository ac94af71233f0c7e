/*
 * Gives user controls a ViewModel property that reads and writes the same object as DataContext.
 */
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls
{
    public class UserControlViewBase : UserControl
    {
        public object ViewModel
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
