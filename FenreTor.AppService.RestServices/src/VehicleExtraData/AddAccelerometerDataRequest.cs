/*
 * Request that wraps one accelerometer sample.
 */
namespace FenreTor.AppService.RestServices.VehicleExtraData
{
    public class AddAccelerometerDataRequest : Request
    {
        public AccelerometerDataModel Data { get; set; }
    }
}
