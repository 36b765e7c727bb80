using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Inspections
{
    public class FinishInspectionRequest : Request
    {
        /// <summary>
        /// Tells the server whether a start was already sent for this inspection, so the finish can
        /// stand alone when it was not.
        /// </summary>
        public bool StartSent { get; set; }
        public int VehicleId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        // Only used by clients that have implemented this. Other clients will use
        // null, and the server will then use NULL as UId in the database. According
        // to MERS-4462, it is ok to have NULLS instead of UIds.
        public string UId { get; set; }

        public InspectionConditionsModel Condition { get; set; }

        /// <summary>
        /// Ids of the processes that were inspected.
        /// </summary>
        public List<int> ProcessIds { get; set; }

        /// <summary>
        /// Same meaning as on StartInspectionRequest.
        /// </summary>
        public bool ForceNewInspection { get; set; }
    }
}
