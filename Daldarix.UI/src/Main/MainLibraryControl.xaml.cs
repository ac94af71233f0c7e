/*
 * Code-behind for a library panel with three bool dependency properties, all defaulting to true.
 * The constructor records the new instance in the shared EasyModeLibraryControls slots. A command
 * handler moves keyboard focus into the first search box found below the panel. A cloud toggle
 * button and a local toggle button are kept mutually exclusive.
 */
namespace Daldarix.UI.Main
{
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using Daldarix.Common.AppFramework;
  using Daldarix.Common.DataModel;
  using Daldarix.Common.Graphics;
  using Daldarix.Presentation.BasicControls;
  using Daldarix.UI.Commands;

  /// <summary>
  /// Interaction logic for MainLibraryControl.xaml
  /// </summary>
  public partial class MainLibraryControl
  {
    /// <summary>
    /// Registered with a default of true. The two registrations below follow the same pattern, so
    /// all three flags start true unless markup or code sets them.
    /// </summary>
    public static readonly DependencyProperty ShowLibraryNavigationProperty = DependencyProperty.Register("ShowLibraryNavigation",
                                                                                                           typeof(bool),
                                                                                                           typeof(MainLibraryControl),
                                                                                                           new UIPropertyMetadata(true));
    public bool ShowLibraryNavigation
    {
      get { return (bool)this.GetValue(ShowLibraryNavigationProperty); }
      set { this.SetValue(ShowLibraryNavigationProperty, value); }
    }

    public static readonly DependencyProperty ShowMaterialsProperty = DependencyProperty.Register("ShowMaterials",
                                                                                                  typeof(bool),
                                                                                                  typeof(MainLibraryControl),
                                                                                                  new UIPropertyMetadata(true));
    public bool ShowMaterials
    {
      get { return (bool)this.GetValue(ShowMaterialsProperty); }
      set { this.SetValue(ShowMaterialsProperty, value); }
    }

    public static readonly DependencyProperty ShowScenesProperty = DependencyProperty.Register("ShowScenes",
                                                                                                typeof(bool),
                                                                                                typeof(MainLibraryControl),
                                                                                                new UIPropertyMetadata(true));
    public bool ShowScenes
    {
      get { return (bool)this.GetValue(ShowScenesProperty); }
      set { this.SetValue(ShowScenesProperty, value); }
    }

    public MainLibraryControl()
    {
      this.InitializeComponent();
      this.Focusable = true;

      // These checks run before a parent's markup can set properties on this new instance, so they
      // see either the default true or a value set in this control's own markup. Each qualifying
      // instance overwrites whatever control was stored in the slot before it.
      if (this.ShowMaterials)
      {
        EasyModeLibraryControls.MaterialControl = this;
      }
      if (this.ShowScenes)
      {
        EasyModeLibraryControls.ScenesControl = this;
      }
    }

    private void HandleFind(object sender, ExecutedRoutedEventArgs e)
    {
      // Takes the first SearchTextBox that the descendant walk yields. When there is none, the
      // command does nothing.
      var view = this.GetVisualDescendents<SearchTextBox>().FirstOrDefault();
      if (view != null)
      {
        Keyboard.Focus(view);
      }
    }

    /// <summary>
    /// Checking one source button unchecks the other, so at most one is checked at a time.
    /// </summary>
    private void CloudToggleButton_OnChecked(object sender, RoutedEventArgs e)
    {
      this.localToggleButton.IsChecked = false;
    }

    private void LocalToggleButton_OnChecked(object sender, RoutedEventArgs e)
    {
      this.cloudToggleButton.IsChecked = false;
    }

    /// <summary>
    /// Swallowing the mouse press on an already checked button stops a click from unchecking it.
    /// The pair therefore acts like radio buttons, and one source stays selected once chosen.
    /// </summary>
    private void LocalToggleButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.localToggleButton.IsChecked == true)
      {
        e.Handled = true;
      }
    }

    private void CloudToggleButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.cloudToggleButton.IsChecked == true)
      {
        e.Handled = true;
      }
    }
  }
}
