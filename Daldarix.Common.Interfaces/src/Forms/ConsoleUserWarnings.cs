/*
 * Console implementation of IUserWarnings that always reports zero warnings and no warnings
 * present.
 */
namespace Daldarix.Common.Interfaces.Forms
{
    public partial class ConsoleUserWarnings : IUserWarnings
    {
        public int WarningsCount
        {
            get { return 0; }
        }

        public bool ContainsWarnings
        {
            get { return false; }
        }
    }
}
