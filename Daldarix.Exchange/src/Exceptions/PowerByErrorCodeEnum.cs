/*
 * Error codes, of which only an unsupported output format is defined.
 */
namespace Daldarix.Exchange.Exceptions
{
    public enum PowerByErrorCodeEnum
    {
        OutputFormatUnsupported
    }
}
