/*
 * Holds the job name, the output folder and four lists of camera, configuration, model-set and
 * animation-set ids. The lists are get-only, so reading XML refills them in place.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    public class RenderOutputOutputSettings : IRenderOutputOutputSettings
    {
        public string JobName { get; set; } = "";
        public string OutputFolder { get; set; } = "";
        public List<Guid> Cameras { get; } = new List<Guid>();
        public List<Guid> Configurations { get; } = new List<Guid>();
        public List<Guid> ModelSets { get; } = new List<Guid>();
        public List<Guid> AnimationSets { get; } = new List<Guid>();
    }
}
