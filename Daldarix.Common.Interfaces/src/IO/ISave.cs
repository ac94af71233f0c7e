/*
 * Saves an object of TYPE to a file name with progress reporting, and exposes its
 * FileSaveSupportInfo.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Interfaces.IO
{
    public interface ISave<TYPE>
    {
        FileSupportInfo FileSaveSupportInfo { get; }
        void Save(TYPE obj, string filename, IProgressState progressState);
    }
}
