/*
 * Fetches the projects and activities set up for a vehicle and reports which of them are currently
 * active, talking JSON to the VehicleProjectService controller. Each call appends
 * CurrentVehicleNumber to the query string, uses the base class's ApiUrl and Client, deserializes
 * the body only on a success status, and otherwise logs a warning with body, status code and
 * reason phrase. Any exception, from building the URI through parsing the reply, is caught and
 * logged, so both methods return null instead of throwing.
 */
using CytaRix.Logging;
using FenreTor.AppService.RestServices.VehicleProjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;

namespace FenreTor.AppService.RestServices.Clients
{
	public class VehicleProjectServiceClient : ServiceClientBase
	{
		private ILogger logger;
		/// <summary>
		/// Must be set before either call; it is inserted into the query string as is, and null
		/// becomes an empty value.
		/// </summary>
		public string CurrentVehicleNumber { get; set; }
		protected override string ControllerName { get { return "VehicleProjectService"; } }

		public VehicleProjectServiceClient(ILogger logger): base(10)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Get's projects (& activities) for vehicle
		/// </summary>
		public async Task<VehicleProjectsResponse> GetVehicleProjects()
		{
			VehicleProjectsResponse serviceResponse = null;

			try
			{
				var uri = new Uri(ApiUrl + "/VehicleProjects" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				// Plain GET with no body; the vehicle is identified by the query parameter.
				using (var response = await Client.GetAsync(uri))
				{
					if (response.IsSuccessStatusCode)
					{
						var jsonResponse = await response.Content.ReadAsStringAsync();
						serviceResponse = JsonConvert.DeserializeObject<VehicleProjectsResponse>(jsonResponse);
					}
					else
					{
						string resultContent = await response.Content.ReadAsStringAsync();
						this.logger.LogMessage(LogSeverity.Warning, "Could not get vehicle projects: " + resultContent + ", response: " + response.StatusCode + " " + response.ReasonPhrase);
					}
				}
			}
			catch (Exception ex)
			{
				this.logger.LogException("Error while getting VehicleProjects", ex);
			}

			return serviceResponse;
		}

		/// <summary>
		/// Send's the list of ActiveProjects (when users changes projects manually, on login, etc)
		/// </summary>
		public async Task<AddVehicleActiveProjectsResponse> AddVehicleActiveProjects(List<AddVehicleActiveProjectsRequest> activateProjectRequests)
		{
			AddVehicleActiveProjectsResponse activateProjectResponse = null;

			try
			{
				var uri = new Uri(ApiUrl + "/AddVehicleActiveProjects" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				// The request list is sent as one JSON array in a single POST, so an empty list
				// still produces a request.
				using (var content = new StringContent(JsonConvert.SerializeObject(activateProjectRequests), System.Text.Encoding.UTF8, "application/json"))
				using (var response = await Client.PostAsync(uri, content))
				{
					if (response.IsSuccessStatusCode)
					{
						var jsonResponse = await response.Content.ReadAsStringAsync();
						activateProjectResponse = JsonConvert.DeserializeObject<AddVehicleActiveProjectsResponse>(jsonResponse);
					}
					else
					{
						var resultContent = await response.Content.ReadAsStringAsync();
						this.logger.LogMessage(LogSeverity.Warning, "Could not activate project: " + resultContent + ", response: " + response.StatusCode + " " + response.ReasonPhrase);
					}
				}
			}
			catch (Exception ex)
			{
				this.logger.LogException("Error while sending active projects", ex);
			}

			// Null means either a non-success status or an exception; callers cannot tell the two
			// apart from the return value.
			return activateProjectResponse;
		}
	}
}
