/*
 * Extends the writable currents contract with GuaranteeReachability and UpdateCurrents, both of
 * which take no arguments and return nothing.
 */
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.Currents
{
    [Obfuscation(Exclude = true)]
    public interface IProjectCurrents : IWriteableCurrents
    {
        void GuaranteeReachability();
        void UpdateCurrents();
    }
}
