/*
 * Posts batches of accelerometer and microphone readings for one vehicle as JSON to the
 * VehicleExtraDataService controller and turns the reply into a typed response. Both methods build
 * the URL from the base class's ApiUrl, an endpoint name and CurrentVehicleNumber, send through
 * the base class's Client, and parse the body only on a success status. Any failure is logged
 * through the injected logger and handed back as a null result rather than an exception, so
 * CurrentVehicleNumber must be assigned before either call.
 */
using CytaRix.Logging;
using FenreTor.AppService.RestServices.VehicleExtraData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace FenreTor.AppService.RestServices.Clients
{
	public class VehicleExtraDataServiceClient : ServiceClientBase
	{
		private ILogger logger;
		/// <summary>
		/// Appended as is to every request's query string; a null value gives an empty
		/// vehicleNumber parameter, since string concatenation treats null as empty.
		/// </summary>
		public string CurrentVehicleNumber { get; set; }
		protected override string ControllerName { get { return "VehicleExtraDataService"; } }

		public VehicleExtraDataServiceClient(ILogger logger) : base(10)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Adds accelerometer data to the server
		/// </summary>
		public async Task<AddAccelerometerDataResponse> AddAccelerometerData(List<AddAccelerometerDataRequest> accelerometerDataModels)
		{
			AddAccelerometerDataResponse serviceResponse = null;

			try
			{
				var uri = new Uri(ApiUrl + "/AddAccelerometerData" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				// The whole list goes out as one JSON array in a single POST, so an empty list
				// still sends a request.
				using (var content = new StringContent(JsonConvert.SerializeObject(accelerometerDataModels), System.Text.Encoding.UTF8, "application/json"))
				using (var response = await Client.PostAsync(uri, content))
				{
					if (response.IsSuccessStatusCode)
					{
						var jsonResponse = await response.Content.ReadAsStringAsync();
						serviceResponse = JsonConvert.DeserializeObject<AddAccelerometerDataResponse>(jsonResponse);
					}
					else
					{
						var resultContent = await response.Content.ReadAsStringAsync();
						// Non-success statuses are not thrown; the body, status code and reason
						// phrase are logged as a warning and serviceResponse stays null.
						this.logger.LogMessage(LogSeverity.Warning, "Could not add accelerometer data: " + resultContent +", response: " + response.StatusCode + " "+ response.ReasonPhrase);
					}
				}
			}
			catch (Exception ex)
			{
				// Catches everything from building the URI to parsing the reply, so invalid JSON
				// or a network error also ends in a null return.
				this.logger.LogException("Error in AddAccelerometerData", ex);
			}

			return serviceResponse;
		}
		

		/// <summary>
		/// Adds microphone data to the server
		/// </summary>
		public async Task<AddMicrophoneDataResponse> AddMicrophoneData(List<AddMicrophoneDataRequest> microphoneDataModels)
		{
			// Same flow as AddAccelerometerData, differing only in endpoint, payload type and log
			// text.
			AddMicrophoneDataResponse serviceResponse = null;

			try
			{
				var uri = new Uri(ApiUrl + "/AddMicrophoneData" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				using (var content = new StringContent(JsonConvert.SerializeObject(microphoneDataModels), System.Text.Encoding.UTF8, "application/json"))
				using (var response = await Client.PostAsync(uri, content))
				{
					if (response.IsSuccessStatusCode)
					{
						var jsonResponse = await response.Content.ReadAsStringAsync();
						serviceResponse = JsonConvert.DeserializeObject<AddMicrophoneDataResponse>(jsonResponse);
					}
					else
					{
						var resultContent = await response.Content.ReadAsStringAsync();
						this.logger.LogMessage(LogSeverity.Warning, "Could not add microphone data: " + resultContent + ", response: " + response.StatusCode + " " + response.ReasonPhrase);
					}
				}
			}
			catch (Exception ex)
			{
				this.logger.LogException("Error in AddMicrophoneData", ex);
			}

			return serviceResponse;
		}
	}
}
