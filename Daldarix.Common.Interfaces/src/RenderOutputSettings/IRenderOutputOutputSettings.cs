/*
 * Output settings: job name and folder, plus Guid lists of cameras, configurations, model sets and
 * animation sets. The list references can't be replaced through this interface, but their contents
 * can change.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputOutputSettings : IRenderOutputSubSettings
    {
        string JobName { get; set; }

        string OutputFolder { get; set; }

        List<Guid> Cameras { get; }

        List<Guid> Configurations { get; }

        List<Guid> ModelSets { get; }

        List<Guid> AnimationSets { get; }
    }
}
