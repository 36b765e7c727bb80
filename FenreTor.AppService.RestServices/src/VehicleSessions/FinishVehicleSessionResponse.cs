/*
 * Reply with no extra fields; only Code and Message apply.
 */
namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class FinishVehicleSessionResponse : AppServiceResponse
    {
    }
}
