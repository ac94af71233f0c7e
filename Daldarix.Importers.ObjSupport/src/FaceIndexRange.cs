/*
 * Pairs start and end face indices marking a span of faces.
 */
namespace Daldarix.Importers.ObjSupport
{
    public class FaceIndexRange
    {
        public int FaceIndexStart;
        public int FaceIndexEnd;
    }
}
