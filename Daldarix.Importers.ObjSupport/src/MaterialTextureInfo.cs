/*
 * Describes one texture map: its file path, clamp flag and bump-map marker.
 */
namespace Daldarix.Importers.ObjSupport
{
    internal class MaterialTextureInfo
    {
        public string path;
        public bool texture_clamped;
        public bool isBumpMap;
    }
}
