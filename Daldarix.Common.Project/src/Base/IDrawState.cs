/*
 * Exposes a readable and writable ModelDrawState for objects that carry one.
 */
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Common.Project.Base
{
    public interface IDrawState
    {
        ModelDrawState ModelDrawState { get; set; }
    }
}
