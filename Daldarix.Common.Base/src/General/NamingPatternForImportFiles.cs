using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Names an imported item after its file, made unique against the names already in use the
    /// way file names are: "Cam", then "Cam (2)", "Cam (3)" and so on.
    /// </summary>
    public static class NamingPatternForImportFiles
    {
        public static string UpdatedName(string fileName, IEnumerable<string> existingNames)
        {
            var names = new HashSet<string>(existingNames.Where(name => name != null));
            if (!names.Contains(fileName))
            {
                return fileName;
            }

            int attemptNumber = 2;
            while (names.Contains(fileName + " (" + attemptNumber + ")"))
            {
                attemptNumber++;
            }
            return fileName + " (" + attemptNumber + ")";
        }
    }
}
