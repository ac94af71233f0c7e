/*
 * WPF user control that tells an IViewModelViewViewer data context when this view binds to it or
 * leaves it.
 */
using System.Windows;
using System.Windows.Controls;

using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.UI.NodeProperties
{
    /// <summary>
    /// Interaction logic for BackgroundNodeView.xaml
    /// </summary>
    public partial class BackgroundNodeView : UserControl
    {
        public BackgroundNodeView()
        {
            // Subscribed before InitializeComponent so that a DataContext set in the XAML is
            // reported too; the old context is released before the new one is attached.
            DataContextChanged += (sender, args) =>
            {
                (args.OldValue as IViewModelViewViewer)?.OnDataContextBinding(this, false);
                (args.NewValue as IViewModelViewViewer)?.OnDataContextBinding(this, true);
            };
            InitializeComponent();
        }
    }
}
