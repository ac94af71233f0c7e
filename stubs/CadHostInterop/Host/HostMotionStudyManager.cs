// Stand-in for the CAD host program (not rebuilt): the motion studies of a document.
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swmotionstudy;

namespace CadHost
{
  public class HostMotionStudyManager : MotionStudyManager
  {
    public List<HostMotionStudy> Studies { get; } = new List<HostMotionStudy>();

    public int GetMotionStudyCount()
    {
      return Studies.Count;
    }

    public string[] GetMotionStudyNames()
    {
      return Studies.Select(study => study.Name).ToArray();
    }

    public MotionStudy GetMotionStudy(string Name)
    {
      return Studies.FirstOrDefault(study => study.Name == Name);
    }
  }
}
