using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A position on the earth in degrees.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class LatitudeLongitude
    {
        public LatitudeLongitude(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
