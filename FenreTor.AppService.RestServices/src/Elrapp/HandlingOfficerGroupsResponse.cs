/*
 * Reply that carries the list of handling officer groups.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    public class HandlingOfficerGroupsResponse : AppServiceResponse
    {
        public List<HandlingOfficerGroupModel> HandlingOfficerGroups { get; set; }
    }
}
