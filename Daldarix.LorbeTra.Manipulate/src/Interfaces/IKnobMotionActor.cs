/*
 * Extends IKnobActor with one motion command. It takes integer translation and rotation triples, a
 * period and a stopped flag.
 */
#region

using System.Reflection;
using Daldarix.Common.Base.Types;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IKnobMotionActor : IKnobActor
    {
        bool ExecuteMotionCommand(Int3 translation, Int3 rotationXyz, int period, bool motionStopped);
    }
}
