using System;

namespace FenreTor.AppService.RestServices.Inspections
{
    public class StartOrFinishInspectionResponse : AppServiceResponse
    {
        /// <summary>
        /// Tells the client whether the server merged this request into an inspection that was
        /// already active.
        /// </summary>
        public bool MergeActiveInspection { get; set; }

        // START RESPONSE
        // Uid is null for clients that doesn't support it.
        public Guid? UId { get; set; }
        /// <summary>
        /// Only set in start responses.
        /// </summary>
        public DateTime? StartTime { get; set; }
    }
}
