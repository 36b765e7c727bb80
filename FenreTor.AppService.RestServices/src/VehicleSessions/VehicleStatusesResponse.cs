/*
 * Reply listing the vehicle statuses as id and name items.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class VehicleStatusesResponse : AppServiceResponse
    {
        public List<ListItemModel> Statuses { get; set; }
    }
}
