// Stand-in for the CAD host's interop types (swmotionstudy): the motion studies of a document.
namespace SolidWorks.Interop.swmotionstudy
{
  public interface MotionStudyManager
  {
    int GetMotionStudyCount();

    string[] GetMotionStudyNames();

    MotionStudy GetMotionStudy(string Name);
  }
}
