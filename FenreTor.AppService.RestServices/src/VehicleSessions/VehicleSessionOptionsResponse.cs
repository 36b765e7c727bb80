/*
 * Reply with the session options: weather, temperature and road condition lists as plain strings,
 * and materials as id and name items.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class VehicleSessionOptionsResponse : AppServiceResponse
    {
        public List<string> WeatherOptions { get; set; }
        public List<string> Temperatures { get; set; }
        public List<string> RoadConditions { get; set; }
        public List<ListItemModel> Materials { get; set; }
        public List<ListItemModel> SolutionMaterials { get; set; }
    }
}
