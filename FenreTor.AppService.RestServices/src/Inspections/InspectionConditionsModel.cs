/*
 * Conditions for an inspection: a comment and three nullable int codes.
 */
namespace FenreTor.AppService.RestServices.Inspections
{
    public class InspectionConditionsModel
    {
        public string Comment { get; set; }
        /// <summary>
        /// These ints are meant to match ids from InspectionSelectableConditionsResponse.
        /// </summary>
        public int? RoadCondition { get; set; }
        public int? TemperatureRange { get; set; }
        public int? WeatherType { get; set; }
    }
}
