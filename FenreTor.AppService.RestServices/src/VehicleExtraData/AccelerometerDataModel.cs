/*
 * Accelerometer sample holding three axis values, X, Y and Z.
 */
namespace FenreTor.AppService.RestServices.VehicleExtraData
{
    public class AccelerometerDataModel : VehicleExtraDataModel
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
