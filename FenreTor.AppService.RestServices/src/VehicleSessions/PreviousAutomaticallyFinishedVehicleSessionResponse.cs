/*
 * Reply holding one VehicleSessionModel.
 */
namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class PreviousAutomaticallyFinishedVehicleSessionResponse : AppServiceResponse
    {
        public VehicleSessionModel VehicleSession { get; set; }
    }
}
