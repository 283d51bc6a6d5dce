// Stand-in for the Windows geolocator (Windows.Devices.Geolocation, with the Windows.Foundation
// async operation and its AsTask) for the net10.0 build of Zalvimex.Platform.Windows. The position
// comes from the setting ZALVIMEX_GEOPOSITION="<latitude>,<longitude>" (invariant culture, read on
// each request); with no setting there is no fix and the request fails, as it does on Windows.
using System.Globalization;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        internal Task<TResult> Operation { get; }
    }

    internal sealed class AsyncOperation<TResult>(Task<TResult> operation) : IAsyncOperation<TResult>
    {
        Task<TResult> IAsyncOperation<TResult>.Operation => operation;
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken) =>
            source.Operation.WaitAsync(cancellationToken);
    }
}

namespace Windows.Devices.Geolocation
{
    public sealed class Geolocator
    {
        public IAsyncOperation<Geoposition> GetGeopositionAsync() => new AsyncOperation<Geoposition>(Task.Run(Locate));

        private static Geoposition Locate()
        {
            string[] setting = Environment.GetEnvironmentVariable("ZALVIMEX_GEOPOSITION")?.Split(',') ?? [];
            if (setting.Length == 2
                && double.TryParse(setting[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(setting[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
            {
                return new Geoposition(new BasicGeoposition { Latitude = latitude, Longitude = longitude });
            }

            throw new TimeoutException("No position fix could be obtained.");
        }
    }

    public sealed class Geoposition
    {
        internal Geoposition(BasicGeoposition position)
        {
            Coordinate = new Geocoordinate(new Geopoint(position));
        }

        public Geocoordinate Coordinate { get; }
    }

    public sealed class Geocoordinate
    {
        internal Geocoordinate(Geopoint point)
        {
            Point = point;
        }

        public Geopoint Point { get; }
    }

    public sealed class Geopoint
    {
        internal Geopoint(BasicGeoposition position)
        {
            Position = position;
        }

        public BasicGeoposition Position { get; }
    }

    public struct BasicGeoposition
    {
        public double Latitude;
        public double Longitude;
    }
}
