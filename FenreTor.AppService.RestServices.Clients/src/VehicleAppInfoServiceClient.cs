/*
 * Reports the running app's version, platform, hardware and OS version to the
 * VehicleAppInfoService, sending the vehicle number as a query parameter. Request construction and
 * response decoding are handed to the inherited CreatePostRequest and HandleResponse helpers.
 */
using CytaRix.Logging;
using FenreTor.AppService.RestServices.VehicleAppInfo;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenreTor.AppService.RestServices.Clients
{
    public class VehicleAppInfoServiceClient : ServiceClientBase
    {
		private readonly ILogger logger;
		public string CurrentVehicleNumber { get; set; }

		protected override string ControllerName => @"VehicleAppInfoService";

		public VehicleAppInfoServiceClient(ILogger logger, int timeOutSeconds = 30) : base(timeOutSeconds)
        {
			this.logger = logger;
        }

        /// <summary>
        /// Starts the async overload without awaiting it, so it returns before the request
        /// completes and the response is discarded; failures show up only in the log.
        /// </summary>
        public void AddAppVersion(int mobileApp, int mobilePlatform, string version, string hardware, string OSVersion)
        {
            AddAppVersion(new AddAppVersionRequest
            {
                MobileApp = mobileApp,
                MobilePlatform = mobilePlatform,
                Version = version,
                Hardware = hardware,
                OSVersion = OSVersion
            });
        }

        public async Task<AddAppVersionResponse> AddAppVersion(AddAppVersionRequest addAppVersionRequest)
		{
			try
			{
				string data = JsonConvert.SerializeObject(addAppVersionRequest);

				// The vehicle number is passed as a named parameter, and the serialized request is
				// passed as the body data.
				using (var request = CreatePostRequest("AddAppVersion", data, null, new KeyValuePair<string, object>("vehicleNumber", CurrentVehicleNumber)))
				{
					using (var response = await Client.SendAsync(request))
					{
						// A failure status is logged but does not return early; the response still
						// goes to HandleResponse, whose result is returned either way.
						if (!response.IsSuccessStatusCode)
						{
							logger.Error($"Could not send appversion: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
						}

						return await HandleResponse<AddAppVersionResponse>(response);
					}
				}
			}
			catch (System.Exception e)
			{
				logger.LogException("Error in AddAppVersion", e);
			}
			// Reached only when an exception was thrown and logged above.
			return null;
		}
	}
}
