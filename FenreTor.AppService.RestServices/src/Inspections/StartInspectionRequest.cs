using System;
using System.Xml.XPath;

namespace FenreTor.AppService.RestServices.Inspections
{
    /// <summary>
    /// Not derived from Request, so it carries no TimeStamp.
    /// </summary>
    public class StartInspectionRequest
    {
        public int VehicleId { get; set; }
        public DateTime StartTime { get; set; }

        // Only used by clients that have implemented this. Other clients will use
        // null, and the server will then use NULL as UId in the database. According
        // to MERS-4462, it is ok to have NULLS instead of UIds.
        public string UId { get; set; }

        // Ask the server to force new inspection start record
        public bool ForceNewInspection { get; set; }
    }
}
