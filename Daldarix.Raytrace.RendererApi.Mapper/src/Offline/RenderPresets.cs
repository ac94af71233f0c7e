/*
 * Builds the optional argument that passes a cluster head node's address and port to the offline
 * renderer, or an empty string when either is missing.
 */
using System;

namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    public static class RenderPresets
    {
        public static string BoostCommandLineArgument(string boostAddress, int boostPort)
        {
            if (String.IsNullOrEmpty(boostAddress) || boostPort == 0)
            {
                return "";
            }

            // The leading space lets the caller append directly, e.g. "node", 5000 gives "
            // -boost_desc node 5000".
            return String.Format(" -boost_desc {0} {1}", boostAddress, boostPort);
        }
    }
}
