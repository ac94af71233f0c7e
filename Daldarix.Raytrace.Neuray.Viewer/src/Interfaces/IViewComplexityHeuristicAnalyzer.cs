namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IViewComplexityHeuristicAnalyzer
	{
		/// <summary>
		/// Based on the current view and what we know about the current IAnimationCurrents tries to figure out how long that will be.
		/// </summary>
		float EstimateCurrentViewComplexity();
	}
}
