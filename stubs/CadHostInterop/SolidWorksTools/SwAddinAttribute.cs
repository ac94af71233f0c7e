// Stand-in for the CAD host's add-in support library: the attribute that describes an add-in to the host and to its registration.
using System;

namespace SolidWorksTools
{
  [AttributeUsage(AttributeTargets.Class)]
  public class SwAddinAttribute : Attribute
  {
    public string Description { get; set; }

    public string Title { get; set; }

    public bool LoadAtStartup { get; set; }
  }
}
