// Stand-in for the CAD host program (not rebuilt): a motion study, its results and its settings; it does not play by itself.
using SolidWorks.Interop.swmotionstudy;

namespace CadHost
{
  public class HostMotionStudy : MotionStudy, MotionStudyResults, MotionStudyProperties
  {
    private double time;

    public HostMotionStudy(string name, double duration, int frameRate)
    {
      Name = name;
      Duration = duration;
      FrameRate = frameRate;
    }

    public string Name { get; }

    public double Duration { get; }

    public int FrameRate { get; }

    /// <summary>
    /// True while the results do not follow the last change of the document.
    /// </summary>
    public bool OutOfDate { get; set; }

    public int PlayMode { get; set; } = 1;

    public int StudyType { get; set; }

    public bool IsPlaying => false;

    public bool SetTime(double Time)
    {
      time = Time;
      return true;
    }

    public double GetTime()
    {
      return time;
    }

    public double GetDuration()
    {
      return Duration;
    }

    public bool Calculate()
    {
      OutOfDate = false;
      return true;
    }

    /// <summary>
    /// Plays nothing: the time stays where it is and the study never reports that it is playing.
    /// </summary>
    public bool PlayFromStart()
    {
      return true;
    }

    public MotionStudyResults GetResults(int StudyType)
    {
      return this;
    }

    public MotionStudyProperties GetProperties(int StudyType)
    {
      return this;
    }

    public bool IsOutOfDate()
    {
      return OutOfDate;
    }

    public int GetFrameRate()
    {
      return FrameRate;
    }
  }
}
