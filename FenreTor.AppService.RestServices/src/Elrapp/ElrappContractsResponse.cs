/*
 * Reply that carries the list of contracts; several of its using directives are not referenced by
 * the class.
 */
using FenreTor.AppService;
using FenreTor.AppService.RestServices;
using FenreTor.AppService.RestServices.VehicleProjects;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    public class ElrappContractsResponse : AppServiceResponse
    {
        public List<ElrappContractModel> ElrappContracts { get; set; }
    }
}
