/*
 * Plain pair of latitude and longitude values with a short-form location text.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class CoordinateAndShortFormModel
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string ShortForm { get; set; }
    }
}
