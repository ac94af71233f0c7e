/*
 * Declares the calls a tutorial uses to highlight a named element, clear that highlight, or flash
 * it.
 */
namespace Daldarix.Presentation.BasicControls.Tutorial
{
    public interface ITutorialController
    {
        void HighlightElement(string elementName);
        void ClearElementHighlight();
        void FlashElementHighlight();
    }
}
