// Stand-in for the Xam.Plugin.Geolocator plugin (not served here): the phone's GPS. The position is
// read from the setting HOLA_POSICION="lat,lon" (invariant culture); without it the call fails, as on
// a phone with no fix.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class clsGeolocalizador
    {
        public Task<Position> GetPositionAsync(int timeoutMilliseconds)
        {
            string[] arrPosicion = (Environment.GetEnvironmentVariable("HOLA_POSICION")
                ?? throw new InvalidOperationException("Sin señal de posición")).Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(arrPosicion[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(arrPosicion[1], CultureInfo.InvariantCulture)
            });
        }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Abstractions.clsGeolocalizador Current { get; } = new Abstractions.clsGeolocalizador();
    }
}
