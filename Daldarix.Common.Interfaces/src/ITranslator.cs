/*
 * Converts a FromClass object into a ToClass one, given progress reporting and a dpi value.
 */
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Interfaces
{
    public interface ITranslator<FromClass, ToClass>
    {
        ToClass Translate(FromClass obj, IProgressState progressState, double dpi);
    }
}
