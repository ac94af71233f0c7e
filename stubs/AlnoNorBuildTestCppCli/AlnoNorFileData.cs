// Stand-in for the counts the native AlnoNor loader reports for a loaded file; the stand-in loader never makes one.
namespace AlnoNorBuildTestCppCli
{
    public class AlnoNorFileData
    {
        public int VertexCount { get; }

        public int FaceCount { get; }
    }
}
