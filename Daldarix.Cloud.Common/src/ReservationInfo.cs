/*
 * Carries a reservation's key, endpoint, reserving party and rendering mode; ToString joins all
 * four into one labeled line.
 */
using System;

namespace Daldarix.Cloud.Common
{
    public class ReservationInfo
    {
        public Guid Key { get; set; }
        public string EndPoint { get; set; }
        public string ReservedBy { get; set; }
        public RenderMode RenderingMode { get; set; }

        public override string ToString() {
            return string.Format("Key: {0}, EndPoint: {1}, Reserved By: {2}, Rendering Mode: {3}",
                        Key, EndPoint, ReservedBy, RenderingMode.ToString());
        }

    }
}
