/*
 * Reply with no extra fields; only Code and Message apply.
 */
namespace FenreTor.AppService.RestServices.VehicleExtraData
{
    public class AddAccelerometerDataResponse : AppServiceResponse
    {
    }
}
