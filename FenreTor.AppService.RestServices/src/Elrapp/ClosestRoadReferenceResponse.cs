/*
 * Reply that wraps one VSRDataModel for the closest road reference lookup.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class ClosestRoadReferenceResponse : AppServiceResponse
    {
        public VSRDataModel VSRData { get; set; }
    }
}
