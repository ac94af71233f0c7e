using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Progress;


namespace Daldarix.Common.Interfaces.IO
{
    /// <summary>
    /// Loader for one type; FileLoadSupportInfo tells which files it can read.
    /// </summary>
    public interface ILoad<TYPE>
    {
        /// <summary>
        /// returns file load support info for the used implementation.  expected to be a 
        /// compile time constant because of its static nature
        /// </summary>
        FileSupportInfo FileLoadSupportInfo { get; }

        /// <summary>
        /// Loads a given object
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="progressState"></param>
        /// <returns></returns>
        TYPE Load(string filename, IProgressState progressState);
    }
}
