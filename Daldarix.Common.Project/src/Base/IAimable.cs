/*
 * Extends IPositionable with a Target matrix, an aim parent transform Guid, and a flag for whether
 * aiming applies.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IAimable : IPositionable
    {
        bool IsAimable { get; }
        Matrix34 Target { get; set; }
        Guid AimParentTransformGuid { get; set; }
    }
}
