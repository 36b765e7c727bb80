/*
 * Reads and ends a vehicle's work session through the VehicleSessionService controller: it fetches
 * the active session, the last session finished automatically, and the selectable options, and
 * posts a finish request. Every method builds a URL from the base class's ApiUrl, an endpoint name
 * and CurrentVehicleNumber, sends through the base class's Client, deserializes the JSON body on a
 * success status, and otherwise logs the reason phrase and body at Error severity. Exceptions are
 * caught and logged, so every kind of failure returns null. Two getters are marked obsolete and
 * point callers to GetVehicleSessionOptions.
 */
using CytaRix.Logging;
using FenreTor.AppService.RestServices.VehicleSessions;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FenreTor.AppService.RestServices.Clients
{
	public class VehicleSessionServiceClient : ServiceClientBase
	{
		private ILogger logger;
		/// <summary>
		/// Must be assigned before any call; it is concatenated into each query string as is, and
		/// null becomes an empty vehicleNumber value.
		/// </summary>
		public string CurrentVehicleNumber { get; set; }
		protected override string ControllerName { get { return "VehicleSessionService"; } }

		/// <summary>
		/// Passes 60 to the base constructor, where the project and extra-data clients pass 10.
		/// </summary>
		public VehicleSessionServiceClient(ILogger logger): base(60)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Get ActiveVehicleSession from server
		/// </summary>
		public async Task<ActiveVehicleSessionResponse> GetActiveVehicleSession()
		{
			ActiveVehicleSessionResponse serviceResponse = null;
			try
			{
				Uri uri = new Uri(ApiUrl + "/ActiveVehicleSession" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				using (var response = await Client.GetAsync(uri))
				{
					if (response.IsSuccessStatusCode)
					{
						// The body is read and parsed in one expression; text that is not valid
						// JSON for this type throws and lands in the catch below, giving null.
						serviceResponse = JsonConvert.DeserializeObject<ActiveVehicleSessionResponse>(await response.Content.ReadAsStringAsync());
					}
					else
					{
						// Logged at Error severity with the reason phrase followed by the response
						// body; unlike the other clients, the status code is not included.
						logger.LogMessage(LogSeverity.Error, "Could not get active vehicle session: " + response.ReasonPhrase + ". " + response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogException("Error in GetActiveVehicleSession", ex);
			}
			return serviceResponse;
		}

		/// <summary>
		/// Get PreviousAutomaticallyFinishedVehicleSession from server
		/// </summary>
		public async Task<PreviousAutomaticallyFinishedVehicleSessionResponse> GetPreviousAutomaticallyFinishedVehicleSession()
		{
			PreviousAutomaticallyFinishedVehicleSessionResponse serviceResponse = null;
			try
			{
				Uri uri = new Uri(ApiUrl + "/PreviousAutomaticallyFinishedVehicleSession" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				using (var response = await Client.GetAsync(uri))
				{
					if (response.IsSuccessStatusCode)
					{
						// Same pattern as GetActiveVehicleSession against a different endpoint and
						// response type.
						serviceResponse = JsonConvert.DeserializeObject<PreviousAutomaticallyFinishedVehicleSessionResponse>(await response.Content.ReadAsStringAsync());
					}
					else
					{
						logger.LogMessage(LogSeverity.Error, "Could not get previous automatically finished vehicle session: " + response.ReasonPhrase + ". " + response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogException("Error in GetPreviousAutomaticallyFinishedVehicleSession", ex);
			}
			return serviceResponse;
		}

		/// <summary>
		/// Get SprinklerMaterials from server
		/// </summary>
		[Obsolete("Use GetVehicleSessionOptions")]
		public async Task<SprinklerMaterialsReponse> GetSprinklerMaterials()
		{
			// Callers still compile but get an obsolete warning; the request has the same shape as
			// the other GETs here.
			SprinklerMaterialsReponse serviceResponse = null;

			try
			{
				Uri uri = new Uri(ApiUrl + "/SprinklerMaterials" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				using (var response = await Client.GetAsync(uri))
				{
					if (response.IsSuccessStatusCode)
					{
						serviceResponse = JsonConvert.DeserializeObject<SprinklerMaterialsReponse>(await response.Content.ReadAsStringAsync());
					}
					else
					{
						logger.LogMessage(LogSeverity.Error, "Could not get materials: " + response.ReasonPhrase + ". " + response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogException("Error in GetSprinklerMaterials", ex);
			}
			return serviceResponse;
		}

		/// <summary>
		/// Get weather options from server, deprecated since weather options are now received with single request from GetVehicleSessionOptions
		/// </summary>
		[Obsolete("Use GetVehicleSessionOptions")]
		public async Task<VehicleSessionWeatherOptionsResponse> GetWeatherOptions()
		{
			VehicleSessionWeatherOptionsResponse serviceResponse = null;
			try
			{
				// Kept only for older callers; the attribute sends new code to
				// GetVehicleSessionOptions.
				Uri uri = new Uri(ApiUrl + "/WeatherOptions" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				using (var response = await Client.GetAsync(uri))
				{
					if (response.IsSuccessStatusCode)
					{
						serviceResponse = JsonConvert.DeserializeObject<VehicleSessionWeatherOptionsResponse>(await response.Content.ReadAsStringAsync());
					}
					else
					{
						logger.LogMessage(LogSeverity.Error, "Could not get weather options: " + response.ReasonPhrase + ". " + response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogException("Error in GetWeatherOptions", ex);
			}
			return serviceResponse;
		}

		/// <summary>
		/// Get vehicle session options, itemnumber, weather options
		/// </summary>
		public async Task<VehicleSessionOptionsResponse> GetVehicleSessionOptions()
		{
			// The replacement named by both obsolete attributes; its doc comment says it returns
			// item number and weather options in one request.
			VehicleSessionOptionsResponse serviceResponse = null;
			try
			{
				Uri uri = new Uri(ApiUrl + "/VehicleSessionOptions" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				using (var response = await Client.GetAsync(uri))
				{
					if (response.IsSuccessStatusCode)
					{
						serviceResponse = JsonConvert.DeserializeObject<VehicleSessionOptionsResponse>(await response.Content.ReadAsStringAsync());
					}
					else
					{
						logger.LogMessage(LogSeverity.Error, "Could not get vehicle session options: " + response.ReasonPhrase + ". " + response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogException("Error in GetVehicleSessionOptions", ex);
			}
			return serviceResponse;
		}

		/// <summary>
		/// Ends current VehicleSession on server
		/// </summary>
		public async Task<FinishVehicleSessionResponse> FinishVehicleSession(FinishVehicleSessionRequest request)
		{
			FinishVehicleSessionResponse serviceResponse = null;

			try
			{
				Uri uri = new Uri(ApiUrl + "/FinishVehicleSession" + "?vehicleNumber=" + this.CurrentVehicleNumber);
				// The request is serialized as a single JSON object, not as a list as in the other
				// clients' POSTs.
				var content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");

				using (var response = await Client.PostAsync(uri, content))
				{
					if (response.IsSuccessStatusCode)
					{
						serviceResponse = JsonConvert.DeserializeObject<FinishVehicleSessionResponse>(await response.Content.ReadAsStringAsync());
					}
					else
					{
						// A rejected finish is only logged, not thrown, so the caller sees it only
						// as a null result.
						logger.LogMessage(LogSeverity.Error, "Could not finish vehicle session: " + response.ReasonPhrase + ". " + response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogException("Error in FinishVehicleSession", ex);
			}

			// Null covers non-success statuses, exceptions and unparsable replies alike, so it
			// does not show whether the server acted on the request.
			return serviceResponse;
		}
	}
}
