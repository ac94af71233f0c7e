/*
 * Declares a public class that holds no state and has one parameterless constructor.
 */
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace Daldarix.Common.Intrinsics
{
public class CpuInstructionSet
{
public CpuInstructionSet()
{
}
}

}
