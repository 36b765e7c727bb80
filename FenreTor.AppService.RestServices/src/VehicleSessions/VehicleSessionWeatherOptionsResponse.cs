/*
 * Reply that lists the weather options as plain strings.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class VehicleSessionWeatherOptionsResponse : AppServiceResponse
    {
        public List<string> WeatherOptions { get; set; }
    }
}
