/*
 * Reply holding one vehicle session, with its id, a required start time and a nullable end time.
 */
using System;

namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class ActiveVehicleSessionResponse : AppServiceResponse
    {
        public VehicleSessionModel VehicleSession { get; set; }        
    }

    public class VehicleSessionModel
    {
        public int Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
