// Stand-in for the CAD host program (not rebuilt): a button of a command group, or a spacer (user ID -1, no callback).
namespace CadHost
{
  public class HostCommandItem
  {
    public string Name { get; set; }

    public int Position { get; set; }

    public string ToolTip { get; set; }

    public int ImageListIndex { get; set; }

    public string CallbackFunction { get; set; }

    public string EnableMethod { get; set; }

    public int UserID { get; set; }

    public int MenuTBOption { get; set; }

    public int CommandID { get; set; }
  }
}
