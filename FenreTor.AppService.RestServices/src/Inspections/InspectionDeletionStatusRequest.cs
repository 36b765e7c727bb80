/*
 * Request and reply for asking which inspection UIds may be deleted; the request type does not
 * inherit Request.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Inspections
{
    public class InspectionDeletionStatusRequest
    {
        public int VehicleId { get; set; }
        public List<string> Uids { get; set; }
    }

    public class InspectionDeletionStatusResponse : AppServiceResponse
    {
        /// <summary>
        /// Starts as an empty list, so an answer with no safe UIds is empty rather than null.
        /// </summary>
        public List<string> UIdsSafeToDelete { get; set; } = new List<string>();
    }
}
