/*
 * Renders six views from the current camera position, one along each positive and negative axis,
 * and saves them as images named forward, right, back, left, up and down in the temporary
 * visualization folder.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Daldarix.Common.Base.PathSettings;
using Daldarix.Common.Base.Types;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    internal partial class OrbitViewCreator : IOrbitViewCreator
    {
        public void NewInternalView(DocumentViewModel documentViewModel)
        {
            Float3 position = documentViewModel.CurrentCamera.Position;
            // The order matches the order the images are added below; the running index i pairs
            // each name with its image.
            string[] names = {"forward", "right", "back", "left", "up", "down"};
            List<Bitmap> images = new List<Bitmap>();

            images.Add(RenderView(position, position + Float3.ZAxis, Float3.YAxis));
            images.Add(RenderView(position, position + Float3.XAxis, Float3.YAxis));
            images.Add(RenderView(position, position - Float3.ZAxis, Float3.YAxis));
            images.Add(RenderView(position, position - Float3.XAxis, Float3.YAxis));
            // The up and down views use the Z axis as their up vector, because Y would be parallel
            // to the viewing direction.
            images.Add(RenderView(position, position + Float3.YAxis, -Float3.ZAxis));
            images.Add(RenderView(position, position - Float3.YAxis, Float3.ZAxis));

            string folder = FolderPaths.TempViz;

            int i = 0;
            foreach (var image in images)
            {
                string file = Path.Combine(folder, names[i++]);
                image.Save(file);
            }
        }
    }
}
