/*
 * Abstracts one loaded version of the native library, letting HdrLightStudio use either wrapper
 * the same way. Its State string is the XML project state that HdrLightStudio parses.
 */
using System;

namespace Daldarix.Plugin.Hdrls
{
  internal interface IHdrDll : IDisposable
  {
    /// <summary>
    /// Sends a raw eDllMsg with two numeric parameters and returns the library status.
    /// </summary>
    eDllReturn Message( eDllMsg msg, long param1, long param2 );
    bool IsLicensed { get; }
    bool IsVisible { get; set; }
    string State { get; set; }
    /// <summary>
    /// Write-only; HdrLightStudio sets it to true after each load.
    /// </summary>
    bool LightPaintingDisabled { set; }
    bool SetBackgroundImage( string value );
    bool PositionLight( double u, double v );
    bool SelectLight( double u, double v );
    event CurrentNodeMovedEvent OnCurrentNodeMoved;
    event EnvMapUpdateEvent OnEnvMapUpdate;
    event OnLiveUpdateFileEvent OnLiveUpdateFile;
    event OnVisibilityChangedEvent OnVisibilityChanged;
  }
}
