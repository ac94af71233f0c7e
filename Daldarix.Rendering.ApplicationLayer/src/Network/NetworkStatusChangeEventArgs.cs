/*
 * Carries the availability value computed when a network change is raised; it cannot change after
 * construction.
 */
using System;

namespace Daldarix.Rendering.ApplicationLayer.Network
{
    public class NetworkStatusChangeEventArgs : EventArgs
    {
        private readonly bool _isAvailable;

        public NetworkStatusChangeEventArgs(bool state)
        {
            _isAvailable = state;
        }

        public bool IsAvailable => _isAvailable;
    }
}
