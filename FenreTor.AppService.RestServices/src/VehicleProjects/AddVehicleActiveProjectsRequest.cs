/*
 * Request that records one project activation or deactivation for a vehicle at a given time.
 */
using System;

namespace FenreTor.AppService.RestServices.VehicleProjects
{
    public class AddVehicleActiveProjectsRequest
    {
        public VehicleProjectActivationModel Data { get; set; }
    }

    public class AddVehicleActiveProjectsResponse : AppServiceResponse
    {
    }

    public class VehicleProjectActivationModel
    {
        public int VehicleId { get; set; }
        public int ProjectId { get; set; }
        public DateTime ChangeTime { get; set; }
        /// <summary>
        /// One model covers both directions: true records a deactivation and false an activation.
        /// </summary>
        public bool Deactivation { get; set; }
    }
}
