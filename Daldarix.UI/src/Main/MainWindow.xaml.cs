/*
 * Code-behind for the main window. Read-only properties hand out the docking panes, grids,
 * splitter and other named elements of the window's markup. The constructor builds the menu and
 * progress control, validates the license and collects the window's menu items. The preview
 * can-execute handler, also exposed so other code can attach it, runs before focused controls see
 * a command query. It disables camera zoom or timeline toggling when the matching flag is set, and
 * moves focus out of a text box or browser while a menu item is pressed. Otherwise it lets only a
 * fixed set of clipboard, search and text-editing commands reach a focused text box or browser.
 */
namespace Daldarix.UI.Main
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Input;
  using Daldarix.Common.AppFramework;
  using Daldarix.Presentation.BasicControls;
  using Daldarix.UI.Commands;

  public partial class MainWindow
  {
    /// <summary>
    /// Gathered once in the constructor after the markup is built; the handler checks it for a
    /// pressed item.
    /// </summary>
    private readonly IEnumerable<MenuItem> menuItems;

    public MainLibraryControl LibraryControl
    {
      get { return this.libraryControl; }
    }

    public MainPaletteControl PaletteControl
    {
      get { return this.paletteControl; }
    }

    public FrameworkElement ModeControl
    {
      get { return this.modeControl; }
    }

    public FrameworkElement ModeControlContainer
    {
      get { return this.modeControlContainer; }
    }

    public AvalonDock.DockingManager DockingManager
    {
      get { return this.dockingManager; }
    }

    public AvalonDock.ResizingPanel HorizontalResizingPanel
    {
      get { return this.horizontalResizingPanel; }
    }

    public AvalonDock.DocumentPane DocumentPane
    {
      get { return this.documentPane; }
    }

    public AvalonDock.DocumentContent WelcomeViewDocument
    {
      get { return this.welcomeViewDocument; }
    }

    public AvalonDock.DockableContent DocumentPanel
    {
      get { return this.documentPanel; }
    }

    public AvalonDock.DockableContent TimelinePanel
    {
      get { return this.timelinePanel; }
    }

    public AvalonDock.DockableContent PlatformPanel
    {
      get { return this.platformPanel; }
    }

    public FrameworkElement PlatformTitlebar
    {
      get { return this.platformTitlebar; }
    }

    public CollapsingSplitter PlatformExpander
    {
      get { return this.Splitter; }
    }

    public Grid PlatformGrid
    {
      get { return this.platformGrid; }
    }

    public Grid MainGrid
    {
      get { return this.mainGrid; }
    }

    public bool DisableCameraZoom { get; set; }

    public bool DisableShowHideTimeline { get; set; }

    public CanExecuteRoutedEventHandler PreviewCanExecuteHandler
    {
      get { return this.MainWindow_OnPreviewCanExecute; }
    }

    public MainWindow()
    {
      this.InitializeComponent();

      this.MainMenu = new MainMenu();

      this.ProgressControl = new ProgressControl();

      // System.ComponentModel.LicenseManager.Validate throws a LicenseException when no valid
      // license can be granted for MainWindow, so construction fails at this point.
      System.ComponentModel.LicenseManager.Validate(typeof(MainWindow));

      this.menuItems = this.GetVisualDescendents<MenuItem>();
    }

    private void MainWindow_OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Handling the query while CanExecute keeps its default false disables the command. Here
      // that is dolly zoom when DisableCameraZoom is set, and the same applies to ShowTimeline
      // just below.
      if (e.Command == CameraCommands.DollyZoomCurrentCamera
        && this.DisableCameraZoom)
      {
        e.Handled = true;
        return;
      }

      if (e.Command == MainCommands.ShowTimeline
        && this.DisableShowHideTimeline)
      {
        e.Handled = true;
        return;
      }

      // Logical focus within this window. When it is a text box and a menu item is being pressed,
      // focus moves on to the next element and the query is left unhandled, so normal routing
      // decides it.
      var focusedElement = FocusManager.GetFocusedElement(this) as TextBox;

      if (focusedElement != null)
      {
        if (this.menuItems != null)
        {
          if (this.menuItems.Any(item => item.IsPressed))
          {
            focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            return;
          }
        }
      }
      
      // Same step for an embedded Browser that holds logical focus.
      var focusedElementBrowser = FocusManager.GetFocusedElement(this) as Browser;
      if (focusedElementBrowser != null)
      {
        if (this.menuItems != null)
        {
          if (this.menuItems.Any(item => item.IsPressed))
          {
            focusedElementBrowser.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            return;
          }
        }
      }

      //// Override menu shortcuts when focused on a control.
      var focus = Keyboard.FocusedElement;
      // Keyboard focus, not logical focus, decides this branch. Every return below leaves the
      // query unhandled so the focused text box or browser can enable the command; for example,
      // Ctrl+C in a search box still copies text.
      if (focus is TextBox || focus is Browser)
      {
        if (e.Command == ApplicationCommands.Copy
            || e.Command == ApplicationCommands.Cut
            || e.Command == ViewCommands.SearchCommand)
        {
          return;
        }

        if (e.Command == ViewCommands.TogglePaletteOrientation)
        {
          return;
        }

        if (e.Command == ApplicationCommands.Paste
             || e.Command == ApplicationCommands.SelectAll
             || e.Command == ApplicationCommands.Find)
        {
          return;
        }

        if (e.Command == EditingCommands.Backspace
            || e.Command == EditingCommands.MoveRightByCharacter || e.Command == EditingCommands.MoveLeftByCharacter
            || e.Command == EditingCommands.MoveLeftByWord || e.Command == EditingCommands.MoveRightByWord
            || e.Command == EditingCommands.SelectLeftByCharacter || e.Command == EditingCommands.SelectRightByCharacter
            || e.Command == EditingCommands.SelectLeftByWord || e.Command == EditingCommands.SelectRightByWord
            || e.Command == EditingCommands.MoveToLineStart || e.Command == EditingCommands.MoveToLineEnd
            || e.Command == EditingCommands.MoveToDocumentStart || e.Command == EditingCommands.MoveToDocumentEnd
            || e.Command == EditingCommands.SelectToLineEnd || e.Command == EditingCommands.SelectToLineStart
            || e.Command == EditingCommands.SelectToDocumentStart || e.Command == EditingCommands.SelectToDocumentEnd
            || e.Command == EditingCommands.Delete)
        {
          return;
        }

        // Allow the platform command shortcut to work when a search field is focused
        if (e.Command == MainCommands.Show3DExperiencePlatformCommand)
        {
          return;
        }

        // Any other command, such as a main menu shortcut, is marked handled with CanExecute
        // false, so it is disabled while typing; ContinueRouting is also set on the query.
        e.Handled = true;
        e.ContinueRouting = true;
      }
    }
  }
}
