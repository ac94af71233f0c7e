using Daldarix.Common.DataModel.Currents;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public static class CurrentsExtensions
    {
        /// <summary>
        /// The currents as their writeable contract, whose slots the actions read and fill.
        /// </summary>
        public static IWriteableCurrents Writeable(this ISimpleCurrents currents)
        {
            return (IWriteableCurrents)currents;
        }
    }
}
