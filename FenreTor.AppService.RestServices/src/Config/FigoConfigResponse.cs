/*
 * Service response carrying one FigoConfigModel alongside the base response fields.
 */
namespace FenreTor.AppService.RestServices.Config
{
    public class FigoConfigResponse : AppServiceResponse
    {
        public FigoConfigModel FigoConfig { get; set; }

    }
}
