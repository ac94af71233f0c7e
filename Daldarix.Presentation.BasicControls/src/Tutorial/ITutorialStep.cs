/*
 * Lets a tutorial step carry a readable and writable string ID for its tutorial element.
 */
namespace Daldarix.Presentation.BasicControls.Tutorial
{
    public interface ITutorialStep
    {
        string TutorialElementID { get; set; }
    }
}
