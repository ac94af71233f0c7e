/*
 * Signatures of the four library callbacks that IHdrDll exposes as events; each handler returns an
 * eDllReturn status.
 */
using Daldarix.Exchange.Util;

namespace Daldarix.Plugin.Hdrls
{
  public delegate eDllReturn CurrentNodeMovedEvent(float fU, float fV);

  public delegate eDllReturn EnvMapUpdateEvent(string rstrFilename);

  public delegate eDllReturn OnLiveUpdateFileEvent(string rstrFilename);

  public delegate eDllReturn OnVisibilityChangedEvent(bool visible);
}
