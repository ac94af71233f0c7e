/*
 * Exposes a single read-only Color3F colour.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    public interface ISimpleColorInfo
    {
        Color3F Color { get; }
    }
}
