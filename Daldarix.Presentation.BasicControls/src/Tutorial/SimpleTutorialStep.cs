/*
 * Plain tutorial step: a registered element key plus its descriptive text.
 */
namespace Daldarix.Presentation.BasicControls.Tutorial
{
	public class SimpleTutorialStep : ITutorialStep
	{
		public string TutorialElementID { get; set; }

		public string Description { get; set; }
	}
}
