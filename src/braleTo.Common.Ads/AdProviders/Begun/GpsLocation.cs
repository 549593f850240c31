/*
 * Holds the latitude and longitude that BegunAdv sends to the page as lat and lon.
 */
namespace Begun.Ads.WindowsPhone7
{
    public struct GpsLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
