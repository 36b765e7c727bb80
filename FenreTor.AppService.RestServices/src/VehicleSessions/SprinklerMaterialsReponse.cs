/*
 * Reply listing two sets of materials, Materials and SolutionMaterials, as id and name items.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class SprinklerMaterialsReponse : AppServiceResponse
    {
        public List<ListItemModel> Materials { get; set; }
        public List<ListItemModel> SolutionMaterials { get; set; }
    }
}
