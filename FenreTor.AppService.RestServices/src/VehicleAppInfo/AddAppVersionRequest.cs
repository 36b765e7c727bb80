/*
 * Reports the app version, hardware and OS; it does not inherit Request, so no timestamp is sent.
 */
using System;

namespace FenreTor.AppService.RestServices.VehicleAppInfo
{
    public class AddAppVersionRequest
    {
        public int MobileApp { get; set; }
        public int MobilePlatform { get; set; }
        public string Version { get; set; }
        public string Hardware { get; set; }
        public string OSVersion { get; set; }
    }
}
