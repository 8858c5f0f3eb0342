// Stands in for Xamarin.Forms.Maps: Map keeps its pins and the region it was moved to; no tiles are
// drawn. Position, Distance and MapSpan do the geometry (spherical Earth).
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    /// <summary>A point in decimal degrees; latitude is clamped to ±90, longitude wrapped to ±180.</summary>
    public readonly record struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(90, Math.Max(-90, latitude));
            var lon = (longitude + 180) % 360;
            Longitude = Math.Abs(longitude) <= 180 ? longitude : (lon < 0 ? lon + 360 : lon) - 180;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public readonly record struct Distance
    {
        internal const double MetersPerMile = 1609.344;
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public double Miles => Meters / MetersPerMile;
        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    /// <summary>A region: its centre and its height and width in degrees.</summary>
    public sealed class MapSpan
    {
        private const double MetersPerDegree = 40075016.686 / 360; // along the equator or a meridian

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Abs(latitudeDegrees), 90);
            LongitudeDegrees = Math.Min(Math.Abs(longitudeDegrees), 180);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Half the smaller side of the region.</summary>
        public Distance Radius => Distance.FromMeters(Math.Min(LatitudeDegrees * MetersPerDegree,
            LongitudeDegrees * MetersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180)) / 2);

        /// <summary>The region centred on center that reaches radius in each direction.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latDegrees = 2 * radius.Meters / MetersPerDegree;
            var cos = Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latDegrees, cos < 1e-9 ? 180 : latDegrees / cos);
        }
    }

    public class Pin : BindableObject
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin));

        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty HasScrollEnabledProperty = BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);
        public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);
        private static readonly BindablePropertyKey VisibleRegionKey = BindableProperty.CreateReadOnly(nameof(VisibleRegion), typeof(MapSpan), typeof(Map), null);
        public static readonly BindableProperty VisibleRegionProperty = VisibleRegionKey.BindableProperty;

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public bool HasScrollEnabled { get => (bool)GetValue(HasScrollEnabledProperty); set => SetValue(HasScrollEnabledProperty, value); }
        public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }

        /// <summary>The region last moved to (null until the first move).</summary>
        public MapSpan VisibleRegion => (MapSpan)GetValue(VisibleRegionProperty);

        /// <summary>The pins on the map.</summary>
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>
        /// This stub sets VisibleRegion at once and ignores animate. In Xamarin.Forms.Maps,
        /// MoveToRegion hands the move and the animate flag to the platform renderer, and
        /// VisibleRegion changes only when the native map reports where it now is.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true) =>
            SetValue(VisibleRegionKey, mapSpan ?? throw new ArgumentNullException(nameof(mapSpan)));
    }
}
