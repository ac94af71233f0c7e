// Stand-in for the CAD host's interop types (swmotionstudy): one motion study (an animation of a document).
namespace SolidWorks.Interop.swmotionstudy
{
  public interface MotionStudy
  {
    string Name { get; }

    int PlayMode { get; set; }

    int StudyType { get; }

    bool IsPlaying { get; }

    bool SetTime(double Time);

    double GetTime();

    double GetDuration();

    bool Calculate();

    bool PlayFromStart();

    MotionStudyResults GetResults(int StudyType);

    MotionStudyProperties GetProperties(int StudyType);
  }
}
