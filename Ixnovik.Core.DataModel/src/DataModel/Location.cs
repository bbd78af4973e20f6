using System;
using System.Globalization;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    public class Location : IDualPrimaryKey
	{
		const int EARTH_RADIUS = 6371; //KM

		[PrimaryKey][AutoIncrement]
        public int LocalId { get; set; }

		[Indexed]
        public int GlobalId { get; set; }
        
        [ForeignKey(typeof(Address))]
        public int LocalAddressId { get; set; }

        [Indexed]
        public int GlobalAddressId { get; set; }

        [ManyToOne(nameof(LocalAddressId))]
        public Address Address { get; set; }

		private double _latitude;
		private double _longitude;

		string _point;

		/// <summary>
		/// Point data retrieved from the database. 
		/// Warning: Type is probably going to change in the future.
		/// </summary>
		public string Point 
		{
			get { return _point; }
			set
			{
				// Setting Point overwrites any Latitude/Longitude assigned earlier.
				_point = value;
				_latitude = GetLatitudeFromPoint();
				_longitude = GetLongitudeFromPoint();
			}
		}

        public bool WasDeleted { get; set; }

		[Ignore]
		public double Latitude
		{
			get
			{
				// 0 doubles as "not computed", so a true latitude of 0 is re-parsed from Point on
				// every read.
				if (_latitude == 0)
				{
					_latitude = GetLatitudeFromPoint();
				}
				return _latitude;
			}

			set
			{
				_latitude = value;
			}
		}

		[Ignore]
		public double Longitude
		{
			get
			{
				if (_longitude == 0)
				{
					_longitude = GetLongitudeFromPoint();
				}
				return _longitude;
			}

			set
			{
				_longitude = value;
			}
		}

		[Ignore]
		public double Accuracy { get; set; }

		double GetLatitudeFromPoint()
		{
			if (!String.IsNullOrEmpty(_point))
			{
				// Expects text such as "POINT(lon lat)": the part after "(" minus its last char,
				// split on whitespace, gives longitude first and latitude second. The en-US
				// culture keeps '.' as the decimal separator on any device locale.
				var xpoint = _point.Substring(_point.IndexOf("(") + 1);
				xpoint = xpoint.Substring(0, xpoint.Length - 1);
				return Double.Parse(xpoint.Split()[1], new CultureInfo("en-US"));
			}
			return 0;
		}

		double GetLongitudeFromPoint()
		{
			if (!String.IsNullOrEmpty(_point))
			{
				var xpoint = _point.Substring(_point.IndexOf("(") + 1);
				xpoint = xpoint.Substring(0, xpoint.Length - 1);
				return Double.Parse(xpoint.Split()[0], new CultureInfo("en-US"));
			}
			return 0;
		}


		public double DistanceTo(Location destination)
		{
			//distance position 1 and 2 - spherical law of cosines

			//phi = latitude and lambda = longitude
			double phi1 = (Math.PI * Latitude) / 180;
			double lambda1 = (Math.PI * Longitude) / 180;
			double phi2 = (Math.PI * destination.Latitude) / 180;
			double lambda2 = (Math.PI * destination.Longitude) / 180;
			// Spherical law of cosines. Rounding can push the Acos argument just above 1 for
			// identical points, so it is held at 1 (distance 0) rather than giving NaN.
			double arccos = Math.Acos(Math.Min(1, (Math.Cos(phi1) * Math.Cos(phi2) * Math.Cos(lambda1) * Math.Cos(lambda2)) +
					  (Math.Cos(phi1) * Math.Sin(lambda1) * Math.Cos(phi2) * Math.Sin(lambda2)) + (Math.Sin(phi1) * Math.Sin(phi2))));
			var d = EARTH_RADIUS * arccos;
			// EARTH_RADIUS is in km, so the result is scaled to metres; 0.001 rad gives 6.371 km,
			// which becomes 6371 m.
			return d * 1000; //m

		}
    }
}
