/*
 * Exposes four named elements of this control's markup, a model tree view and the materials, scene
 * and camera palette views, as read-only properties so that code outside the control can reach
 * them.
 */
namespace Daldarix.UI.Main
{
  using System.Windows.Controls;
  using Daldarix.Common.DataModel;
  using Daldarix.Common.Graphics;
  using Daldarix.UI.Palette;

  /// <summary>
  /// Interaction logic for MainDocumentControl.xaml
  /// </summary>
  public partial class MainDocumentControl : UserControl
  {
    public NodeViewModelTreeView ModelsTreeView
    {
      get { return this.modelsTreeView; }
    }

    public PaletteView MaterialsPaletteView
    {
      get { return this.materialsPaletteView; }
    }

    public PaletteView ScenePaletteView
    {
      get { return this.scenePaletteView; }
    }

    public PaletteView CameraPaletteView
    {
      get { return this.camerasPaletteView; }
    }

    public MainDocumentControl()
    {
      this.InitializeComponent();
    }
  }
}
