// Stand-in for the native AlnoNor CAD-file loader's test wrapper (C++/CLI, not to be had): it reads no CAD format, so every load fails and says so.
using System;

namespace AlnoNorBuildTestCppCli
{
    public class AlnoNorBuildTester
    {
        /// <summary>
        /// Would load the file through the native loader and count what it holds; this build has no loader.
        /// </summary>
        public AlnoNorFileData TestFileLoad(string filePath)
        {
            throw new NotSupportedException("This build has no AlnoNor loader: it reads no CAD files, so " + filePath + " was not loaded.");
        }
    }
}
