/*
 * Reply giving the start time and the UId of a started inspection.
 */
using System;

namespace FenreTor.AppService.RestServices.Inspections
{
    public class StartedInspectionResponse : AppServiceResponse
    {
        public DateTime StartTime { get; set; }
        public Guid UId { get; set; }
    }
}
