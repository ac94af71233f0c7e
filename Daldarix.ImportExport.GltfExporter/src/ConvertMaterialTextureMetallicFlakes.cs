/*
 * Returns the scene texture ID of one generated flakes bitmap shared by the scene. The bank is
 * checked under the fixed key "FlakesBumpTexture", and only on a miss is a bitmap generated,
 * saved, added to the scene and registered under that key.
 */
using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter
{
    public class
        ConvertMaterialTextureMetallicFlakes
    {

        public static int // returns image index in scene
         GenerateFlakesTexture(GltfScene scene)
        {
            GltfTexture t = null;

            string file = scene.mTextureBank.GetFile("FlakesBumpTexture");
            if (file != null)
            {
                t = scene.GetTextureFromStore(file);
            }

            // Also generates when the bank names a file that the store doesn't return.
            if (t == null)
            {
                Bitmap bitmap = GltfTextureOps.GenerateFlakesBitmap();



                string filename = scene.GetTextureAssetFilename();
                filename = GltfTextureOps.SaveBitmap(bitmap, filename, false);
                t = scene.AddTextureToScene(filename);

                scene.mTextureBank.AddFile(filename, "FlakesBumpTexture");
            }



            return t.mID;
        }
    }



}
