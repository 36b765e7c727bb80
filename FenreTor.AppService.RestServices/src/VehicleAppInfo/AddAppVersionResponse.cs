/*
 * Reply with no extra fields; only Code and Message apply.
 */
namespace FenreTor.AppService.RestServices.VehicleAppInfo
{
    public class AddAppVersionResponse : AppServiceResponse
    {
    }
}
