/*
 * Code-behind for a camera properties panel that keeps the aspect-ratio width and height boxes in
 * step with the camera view model. The view model is cached whenever the data context changes.
 * Edits in either box raise the view model's AspectRatioChanged flag, but only while the options
 * toggle is unchecked. Escape restores the view model's values and clears the flag, and the apply
 * button pushes both boxes to the view model and clears it.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.DataModel.ViewModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Presentation.BasicControls;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Daldarix.UI.NodeProperties
{
    /// <summary>
    /// Interaction logic for CameraNodeView.xaml
    /// </summary>
    [Obfuscation(Exclude = true)]
    public partial class CameraNodeView
    {
        #region Private variables
        /// <summary>
        /// Null whenever the DataContext is not an ICameraViewModel, so the key and value-change
        /// handlers check it before use.
        /// </summary>
        private ICameraViewModel viewModel;
        private IEnumerable enumerable;
        private IEnumerable<ISmartComboBoxItem> items;
        
        private ValidationError validationError;
        private BindingExpressionBase cameraNameBindingExpressionBase;
        private BindingExpression cameraNameBindingExpression;
        #endregion

        #region Constructors
        public CameraNodeView()
        {
            this.InitializeComponent();

            DataContextChanged += DataContextChangedHandler;
            PreviewKeyDown += PreviewKeyDownHandler;

            // Read after InitializeComponent, because the XAML bindings on the camera-name box
            // exist only from that point.
            cameraNameBindingExpression = BindingOperations.GetBindingExpression(CameraNameLabeledTextBox, TextBox.TextProperty);
            cameraNameBindingExpressionBase = BindingOperations.GetBindingExpressionBase(CameraNameLabeledTextBox,
                TextBox.TextProperty);
            validationError = new ValidationError(new ExceptionValidationRule(), cameraNameBindingExpression);
        }
        #endregion

        #region Event handlers
       

        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as ICameraViewModel;            
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so Escape is seen here before the focused box handles it,
            // and only pending aspect-ratio edits are reverted.
            if (e.Key == Key.Escape && viewModel != null && viewModel.AspectRatioChanged)
            {
                CameraAspectRatioWidthNumericTextBox.Value = viewModel.AspectRatioWidth;
                CameraAspectRatioHeightNumericTextBox.Value = viewModel.AspectRatioHeight;
                viewModel.AspectRatioChanged = false;
            }
        }

        private void ApplyAspectRatioButtonClicked(object sender, RoutedEventArgs e)
        {
            // Width is captured before the height is pushed, then written back, so any change the
            // height update makes to the width box through its binding is dropped before width is
            // pushed.
            var ratio = CameraAspectRatioWidthNumericTextBox.Value;
            var bindingExpression =
                CameraAspectRatioHeightNumericTextBox.GetBindingExpression(NumericTextBox.ValueProperty);
            bindingExpression.UpdateSource();
            CameraAspectRatioWidthNumericTextBox.Value = ratio;
            bindingExpression =
                CameraAspectRatioWidthNumericTextBox.GetBindingExpression(NumericTextBox.ValueProperty);
            bindingExpression.UpdateSource();
            viewModel.AspectRatioChanged = false;
        }

        private void OnAspectRatioValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (viewModel == null)
                return;
            // A checked or indeterminate toggle leaves the flag untouched.
            if (!CameraAspectRatioOptionsButton.IsChecked.HasValue || CameraAspectRatioOptionsButton.IsChecked.Value)
                return;
            // For example, with view-model height 9 and height box 10 the flag becomes true, and
            // typing 9 back makes it false again if width also matches.
            viewModel.AspectRatioChanged = viewModel.AspectRatioHeight != CameraAspectRatioHeightNumericTextBox.Value ||
                                           viewModel.AspectRatioWidth != CameraAspectRatioWidthNumericTextBox.Value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            enumerable = CameraNameLabeledTextBox.Tag as IEnumerable;
            // OfType is deferred: it keeps only ISmartComboBoxItem elements and filters them when
            // items is enumerated, and items stays null if Tag is not an IEnumerable.
            if (enumerable != null)
                items = enumerable.OfType<ISmartComboBoxItem>();
        }
        #endregion
    }
}
