/*
 * Shows a vault file's data card in a fixed-size, draggable WPF window. A caller runs AddInfo,
 * which logs into the named vault if needed, finds the file and its folder, and creates the card
 * view inside this window's native handle. The card's pixel size is stored and turned into window
 * size through the current DPI scale, and again whenever the DPI changes. The card's data is saved
 * when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using EPDM.Interop.epdm;

namespace Daldarix.UI.PDMVault
{
  /// <summary>
  /// Interaction logic for DataCardView.xaml
  /// </summary>
  public partial class DataCardView
  {
    private IEdmCardView63 view;
    public DataCardView()
    {
      InitializeComponent();
      // Stored here so UpdateWindowSize has a scale before any DPI change arrives.
      Dpi = VisualTreeHelper.GetDpi(this);
      Closing += DataCardView_Closing;
    }

    private void DataCardView_Closing(object sender, CancelEventArgs e)
    {
      // Null-conditional because the window may close before AddInfo creates a card.
      view?.SaveData();
    }

    public bool AddInfo(string SelectedVault, string selectedFilepath)
    {
      WindowInteropHelper wih = new WindowInteropHelper(this);
      // EnsureHandle makes the native handle before the window is shown, so it can serve as the
      // login and card parent.
      var hWnd = wih.EnsureHandle();
      IEdmVault7 vault1 = new EdmVault5();

      if (!vault1.IsLoggedIn)
        vault1.LoginAuto(SelectedVault, hWnd.ToInt32());

      IEdmFile14 file = (IEdmFile14)vault1.GetFileFromPath(selectedFilepath, out IEdmFolder5 ppoStartFolder);

      IEdmFolder10 folder10 = (IEdmFolder10)ppoStartFolder;

      try
      {
        view = (IEdmCardView63)folder10.CreateCardView2(file.ID, hWnd.ToInt32(), 0, 0, null, 253);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Exception: " + ex.Message);
        return false;
      }

      if (view == null)
      {
        MessageBox.Show("No card View");
        return false;
      }

      int lWidth, lHeight;
      object focus = 0;
      view.SetFocus(ref focus);
      view.GetCardSize(out lWidth, out lHeight);
      CardWidth = lWidth;
      // Adds 32 pixels to the reported card height.
      CardHeight = lHeight + 32;

      UpdateWindowSize();

      view.ShowWindow(true);
      folder10.Refresh();
      return true;
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      DragMove();
    }

    /// <summary>
    /// Equal Min and Max lock the size; card pixels over scale, e.g. 300 at DpiScaleX 1.5 gives
    /// 200.
    /// </summary>
    private void UpdateWindowSize()
    {
      // Calculate the new window size
      double newWidth = CardWidth / (Dpi.DpiScaleX);
      this.Width = newWidth;
      this.MinWidth = newWidth;
      this.MaxWidth = newWidth;

      double newHeight = CardHeight / (Dpi.DpiScaleY);
      this.Height = newHeight;
      this.MinHeight = newHeight;
      this.MaxHeight = newHeight;
    }

    private DpiScale Dpi { get; set; }
    private int CardWidth { get; set; }
    private int CardHeight { get; set; }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
      base.OnDpiChanged(oldDpi, newDpi);
      Dpi = newDpi;
      UpdateWindowSize();
    }
  }
}
