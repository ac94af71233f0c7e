using System;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Maths;

namespace Daldarix.Common.Project.Base
{
    /// <summary>
    /// Stores data for the environment physical sky.
    /// </summary>
    [Serializable]
    public class EnvironmentPhysicalSkyData : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentPhysicalSkyData"/> class.
        /// </summary>
        public EnvironmentPhysicalSkyData()
        {
            this.Haze = 0.1f;
            this.RedBlueShift = 0.0f;
            this.Saturation = 0.5f;
            this.HorizonBlur = 0.1f;

            this.GroundColor = new Color3(0.4f, 0.4f, 0.4f);

            this.NightColor = Color3.Black;

            // Not unit length. Its length is 0.5, from sqrt(0.3² + 0.4²).
            this.SunDirection = new Float3(0, 0.3f, 0.4f);

            this.SunIntensity = 5.0f;
            this.SunSize = 2.5f;
            this.SunGlow = 0.0f;

            // Pittsburgh longitude: -80.009, latitude: 40.441
            // Boston Azimuth(longitude): -71.25749, Elevation (latitude): 42.40248
            // Detroit (-83.045, 42.331)
            this.Latitude = MathHelpers.DegreesToRadians(42.40248f);
            // Stored in radians. For example, 42.40248° is about 0.7401 rad.
            this.Longitude = MathHelpers.DegreesToRadians(-71.25749f);
            // Goes through the TimeZoneId setter, which looks the id up, so an id the lookup
            // cannot resolve fails here at construction.
            this.TimeZoneId = "Eastern Standard Time";

            // Boston summer solstice (sunrise: 5:06am, sunset: 8:45pm);
            // test times: 5:06am, 12:00pm, 3:30pm, 7:40pm
            this.Time = DateTime.Today.AddHours(12);
        }


        #region Public Properties

        /// <summary>
        /// Gets or sets the sky haze.
        /// </summary>
        public float Haze { get; set; }

        /// <summary>
        /// Gets or sets the red/blue (hue) shift.
        /// </summary>
        /// <value>The red blue shift.</value>
        public float RedBlueShift { get; set; }

        /// <summary>
        /// Gets or sets the sky saturation.
        /// </summary>
        /// <value>The saturation.</value>
        public float Saturation { get; set; }

        /// <summary>
        /// Gets or sets the gradual sky blur from horizon to zenith.
        /// </summary>
        /// <value>The horizon blur.</value>
        public float HorizonBlur { get; set; }

        /// <summary>
        /// Gets or sets the color of the ground.
        /// </summary>
        /// <value>The color of the ground.</value>
        public Color3 GroundColor { get; set; }

        /// <summary>
        /// Gets or sets the night sky color.
        /// </summary>
        /// <value>The color of the night.</value>
        public Color3 NightColor { get; set; }

        /// <summary>
        /// Gets or sets the sun direction.
        /// </summary>
        /// <value>The sun direction.</value>
        public Float3 SunDirection { get; set; }

        /// <summary>
        /// Gets or sets the sun intensity.
        /// </summary>
        /// <value>The sun intensity.</value>
        public float SunIntensity { get; set; }

        /// <summary>
        /// Gets or sets the size of the sun.
        /// </summary>
        /// <value>The size of the sun.</value>
        public float SunSize { get; set; }

        /// <summary>
        /// Gets or sets the sun glow.
        /// </summary>
        /// <value>The sun glow.</value>
        public float SunGlow { get; set; }

        /// <summary>
        /// Gets or sets the city latitude.
        /// </summary>
        public float Latitude { get; set; }

        /// <summary>
        /// Gets or sets the city longitude.
        /// </summary>
        public float Longitude { get; set; }

        /// <summary>
        /// Gets or sets the time on the current day.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the time zone identifier.
        /// </summary>
        /// <value>The time zone identifier.</value>
        public string TimeZoneId
        {
            get => this._timeZoneId;
            set
            {
                // The lookup is skipped when the value has not changed.
                if (value == this._timeZoneId) return;
                // Stores the id the lookup returns, not the raw input, so the stored id always
                // comes from the resolved zone.
                this._timeZoneId = TimeZoneHelpers.FindSystemTimeZoneById(value).Id;
            }
        }

        /// <summary>
        /// Gets or sets the physical sky gamma.
        /// </summary>
        public double SkyGamma { get; set; }

        #endregion // Public Properties

        #region Override of Object

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="object"/> is equal to the current <see cref="object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Null or any other type compares unequal.
            if (!(obj is EnvironmentPhysicalSkyData)) return false;
            EnvironmentPhysicalSkyData skyData = (EnvironmentPhysicalSkyData)obj;

            // SunDirection and SkyGamma are not compared, so two skies that differ only in those
            // count as equal.
            if ( skyData.Haze != this.Haze )
                return false;
            if ( skyData.RedBlueShift != this.RedBlueShift )
                return false;
            if ( skyData.Saturation != this.Saturation )
                return false;
            if ( skyData.HorizonBlur != this.HorizonBlur )
                return false;
            if ( skyData.GroundColor != this.GroundColor )
                return false;
            if ( skyData.NightColor != this.NightColor )
                return false;
            if ( skyData.SunIntensity != this.SunIntensity )
                return false;
            if ( skyData.SunSize != this.SunSize )
                return false;
            if ( skyData.SunGlow != this.SunGlow )
                return false;
            if ( skyData.Latitude != this.Latitude )
                return false;
            if ( skyData.Longitude != this.Longitude )
                return false;
            // Compares the full DateTime, date included, not just the time of day.
            if ( skyData.Time != this.Time )
                return false;
            if ( skyData.TimeZoneId != this.TimeZoneId )
                return false;
            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes on Time only. Equal objects share a Time, so the hash stays consistent with
            // Equals.
            return this.Time.GetHashCode();
        }
        #endregion

        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // A shallow copy; the string and value fields are copied directly.
            return this.MemberwiseClone();
        }
        #endregion // Implementation of ICloneable


        #region Color Helpers

        /// <summary>
        /// Sets the color of the ground using three bytes at once.
        /// </summary>
        /// <param name="r">The red component of the color (0..255).</param>
        /// <param name="g">The green component of the color (0..255).</param>
        /// <param name="b">The blue component of the color (0..255).</param>
        public void SetGroundColor(byte r, byte g, byte b)
        {
            // The bytes go straight to the Color3 constructor; any scaling from 0..255 happens
            // there.
            this.GroundColor = new Color3(r, g, b);
        }

        #endregion // Color Helpers

        #region API Query Helpers

        /// <summary>
        /// Gets the offset from UTC (GTM) for this profile's time.
        /// </summary>
        public TimeSpan TimeZoneUtcOffset()
        {
            // Uses the offset in effect at Time, so daylight saving follows the stored date.
            return TimeZoneHelpers.FindSystemTimeZoneById(this.TimeZoneId).GetUtcOffset(this.Time);
        }
        #endregion

        #region Private Member(s)

        private string _timeZoneId;

        #endregion Private Member(s)
    }
}
