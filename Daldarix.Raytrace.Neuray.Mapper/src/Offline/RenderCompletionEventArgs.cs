/*
 * Event data that names the file a finished render produced.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;

    public class RenderCompletionEventArgs : EventArgs
    {
        //---properties

        public string YieldFilename { get; set; }
    }
}
