// Stand-in for the CAD host program (not rebuilt): a solid body of a part and its faces.
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostBody : Body2
  {
    public HostBody(string name, params HostFace[] faces)
    {
      Name = name;
      Faces.AddRange(faces);
    }

    public string Name { get; }

    public bool Visible { get; set; } = true;

    public List<HostFace> Faces { get; } = new List<HostFace>();

    public new int GetType()
    {
      return 0;
    }

    public dynamic GetFaces()
    {
      return Faces.Cast<object>().ToArray();
    }

    public Texture GetTexture(string ConfigurationName)
    {
      return null;
    }

    public object GetGraphicsBody()
    {
      return null;
    }
  }
}
