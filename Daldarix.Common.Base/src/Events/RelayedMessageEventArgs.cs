/*
 * Event data holding a string array of parameters set at construction.
 */
using System;

namespace Daldarix.Common.Base.Events
{
    public class RelayedMessageEventArgs : EventArgs
    {
        public string[] Parameters { get; }

        public RelayedMessageEventArgs(string[] parameters)
        {
            this.Parameters = parameters;
        }
    }
}
