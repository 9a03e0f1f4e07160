/*
 * Holds a latitude and longitude pair as a ValType.Geolocation value. Validity is a range check
 * made on demand, not at construction, so out-of-range coordinates are accepted and only reported
 * through IsValid. Equality and hashing both use the two coordinates.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class GeolocationVal : Val, IEquatable<GeolocationVal>
    {
        private readonly double _latitude;
        private readonly double _longitude;

        public GeolocationVal(double latitude, double longitude) : base()
        {
            _latitude = latitude;
            _longitude = longitude;
        }

        #region Public Properties

        public override bool IsValid
        {
            get
            {
                // The bounds are exclusive, so a latitude of 90 or a longitude of -180 makes the
                // value invalid. NaN in either coordinate fails every comparison and is also
                // invalid.
                return _latitude > -90 && _latitude < 90 && _longitude > -180 & _longitude < 180; 
            }
        }

        public override ValType ValueType
        {
            get
            {
                return ValType.Geolocation;
            }
        }

        public override object ValueObj
        {
            get
            {
                // Returns the instance itself, so callers read Latitude and Longitude from it.
                return this;
            }
        }

        public double Latitude
        {
            get
            {
                return _latitude;
            }
        }

        public double Longitude
        {
            get
            {
                return _longitude;
            }
        }
        #endregion Public Properties

        public override bool Equals(object obj)
        {
            if (!(obj is GeolocationVal))
                return base.Equals(obj);
            return Equals(obj as GeolocationVal);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares.
            return HashCode.Combine(_latitude, _longitude);
        }

        public override string ToString()
        {
            return String.Format("<Geolocation {0},{1}>", _latitude, _longitude);
        }

        public bool Equals(GeolocationVal other)
        {
            return other != null &&
                   _latitude == other._latitude &&
                   _longitude == other._longitude;
        }
    }
}
