/*
 * Reply that lists the choosable road conditions, temperature ranges and weather types.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Inspections
{
    /// <summary>
    /// Response from a call to "GetInspectionSelectableConditions"
    /// </summary>
    public class InspectionSelectableConditionsResponse : AppServiceResponse
    {
        /// <summary>
        /// Each list starts empty; the selected Id from each one goes into the matching int field
        /// of InspectionConditionsModel.
        /// </summary>
        public List<ListItemModel> RoadConditions { get; set; } = new List<ListItemModel>();
        public List<ListItemModel> TemperatureRanges { get; set; } = new List<ListItemModel>();
        public List<ListItemModel> WeatherTypes { get; set; } = new List<ListItemModel>();
    }
}
