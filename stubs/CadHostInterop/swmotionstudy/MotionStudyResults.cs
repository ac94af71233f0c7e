// Stand-in for the CAD host's interop types (swmotionstudy): the calculated results of a motion study.
namespace SolidWorks.Interop.swmotionstudy
{
  public interface MotionStudyResults
  {
    bool IsOutOfDate();
  }
}
