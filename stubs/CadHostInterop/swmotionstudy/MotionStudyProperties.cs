// Stand-in for the CAD host's interop types (swmotionstudy): the settings of a motion study.
namespace SolidWorks.Interop.swmotionstudy
{
  public interface MotionStudyProperties
  {
    int GetFrameRate();
  }
}
