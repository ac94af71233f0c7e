using System;
using System.IO;
using CadHost;
using SolidWorks.Interop.swconst;

namespace CadHostExample
{
    /// <summary>
    /// Does what the host does: opens a part with two bodies, two appearances and a camera, loads the
    /// add-in, connects it, asks its add-in manager to save the document as a project and disconnects it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var projectFile = Path.GetFullPath(args.Length > 0 ? args[0] : "Bracket.svpj");

            var host = new HostApplication();
            var part = new HostDocument(swDocumentTypes_e.swDocPART, "Bracket", Path.GetFullPath("Bracket.sldprt"), string.Empty);
            var plate = new HostBody("Plate", Quad(0, 0.1f, 0), Quad(0, 0.1f, 0.01f));
            var pin = new HostBody("Pin", Quad(0.04f, 0.06f, 0.02f), Quad(0.04f, 0.06f, 0.05f));
            part.Bodies.Add(plate);
            part.Bodies.Add(pin);
            part.Appearances.Add(new HostRenderMaterial("steel.p2m", plate) { PrimaryColor = 0x808080 });
            part.Appearances.Add(new HostRenderMaterial("red plastic.p2m", pin) { PrimaryColor = 0x0000FF });
            part.Cameras.Add(new HostCamera("Front", new HostMathVector(0.05, 0.05, 0.3), new HostMathVector(0.05, 0.05, 0)));
            host.Open(part);

            var addin = new VisualizeAddin.VisualizeAddin();
            addin.ConnectToSW(host, 1);
            addin.GetAddinManager().Save(projectFile);
            addin.DisconnectFromSW();

            Console.WriteLine(projectFile);
            return File.Exists(projectFile) ? 0 : 1;
        }

        /// <summary>
        /// A square face of two triangles, from min to max in x and y at height z.
        /// </summary>
        private static HostFace Quad(float min, float max, float z)
        {
            return new HostFace(new[]
            {
                min, min, z, max, min, z, max, max, z,
                min, min, z, max, max, z, min, max, z
            });
        }
    }
}
