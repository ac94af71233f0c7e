// Stand-in for the CAD host's add-in support library: writes an add-in's embedded images to files the host loads as icons.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SolidWorksTools.File
{
  public class BitmapHandler : IDisposable
  {
    private readonly List<string> files = new List<string>();

    public string CreateFileFromResourceBitmap(string resourceName, Assembly assembly)
    {
      var path = Path.Combine(Path.GetTempPath(), resourceName);
      using (var resource = assembly.GetManifestResourceStream(resourceName))
      using (var file = System.IO.File.Create(path))
      {
        resource.CopyTo(file);
      }
      files.Add(path);
      return path;
    }

    public void Dispose()
    {
      foreach (var path in files)
      {
        System.IO.File.Delete(path);
      }
      files.Clear();
    }
  }
}
