using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// HDR Editor provides controls for HDRI and Radiance lighting.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IHdrEditor : IDisposable
    {
        bool IsOpen { get; set; }

        bool IsActive { get; set; }

        /// <summary>
        /// ActiveInstance and NewInstance let several editors exist side by side while one of them
        /// is the active one.
        /// </summary>
        IHdrEditor ActiveInstance { get; }

        /// <summary>
        /// Determine whether the radiance script is still running.
        /// </summary>
        bool IsRunning { get; set; }

        /// <summary>
        /// Determine wether the radiance editor has unsaved modifications.
        /// </summary>
        bool IsModified { get; }

        bool IsRenderNeeded { get; }

        bool IsLicensed { get; }

        string State { get; set; }

        string BackgroundFile { get; }

        string TargetFile { get; }
        
        bool SetBackground(string file);
        
        IEnumerable<string> GetLinkedTextureFilenames();

        void ReplaceLinkedTextureFilenames(IEnumerable<string> list);

        /// <summary>
        /// u and v are the coordinates on the HDR image where the light is placed or picked. The
        /// bool reports whether the call succeeded.
        /// </summary>
        bool PositionLight(double u, double v);

        bool SelectLight(double u, double v);

        IHdrEditor NewInstance();

        event EventHandler Event;
    }
}
