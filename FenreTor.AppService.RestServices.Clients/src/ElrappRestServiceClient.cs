/*
 * A client for the ElrappService controller. Each method builds an address from the inherited
 * ApiUrl, an endpoint name and CurrentVehicleNumber, then sends a GET or a POST through the
 * inherited Client. On a success status it deserializes the JSON body with Newtonsoft.Json into
 * the matching response type. A non-success status or any exception is logged and becomes a null
 * result, so callers check for null rather than catch. GetClosestVSRData builds on
 * GetClosestRoadReference and also pushes its outcome to an event and an optional callback.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using FenreTor.AppService.RestServices.Elrapp;
using CytaRix.Logging;
using FenreTor.AppService.RestServices.Inspections;

namespace FenreTor.AppService.RestServices.Clients
{
    public class ElrappRestServiceClient : ServiceClientBase
    {
        /// <summary>
        /// Every method calls this in its catch block without a null check, so it must not be null
        /// or the first failure escapes as a NullReferenceException.
        /// </summary>
        private ILogger logger;
        /// <summary>
        /// Read on every call and placed unescaped in each URL as vehicleNumber; a null value
        /// becomes an empty parameter, so it should be set before any request.
        /// </summary>
        public string CurrentVehicleNumber { get; set; }

        protected override string ControllerName => @"ElrappService";

        public ElrappRestServiceClient(ILogger logger) : base(30)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Fetches BasicRSchemaFormsResponse for the position given by ns and ew and the given
        /// distance; it returns null on any failure.
        /// </summary>
        public async Task<BasicRSchemaFormsResponse> GetBasicRSchemaForms(double ns, double ew, int distance)
        {
            BasicRSchemaFormsResponse serviceResponse = null;

            try
            {
                // Formats coordinates with the invariant culture so the decimal separator is
                // always '.'; for example, 59.91 is sent as 59.91 rather than 59,91 under a comma
                // culture.
                var address = new Uri($"{ApiUrl}/GetBasicRSchemaForms?vehicleNumber={CurrentVehicleNumber}&ns={ns.ToString(CultureInfo.InvariantCulture)}&ew={ew.ToString(CultureInfo.InvariantCulture)}&distance={distance}");
                // GetAsync without a completion option buffers the whole body before returning, so
                // the response content is complete when the using block runs.
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    // Only a success status is deserialized; malformed JSON makes
                    // DeserializeObject throw, and the catch below turns that into a null result.
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<BasicRSchemaFormsResponse>(message);
                    }
                    else
                    {
                        // The error body is read synchronously through .Result and appended after
                        // the reason phrase in the log entry.
                        logger.LogMessage(LogSeverity.Error, $"Could not get basic elrapp rschemas: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts (TaskCanceledException) and a UriFormatException from a
                // malformed ApiUrl are all logged here and swallowed, so serviceResponse stays
                // null.
                logger.LogException("Error in GetBasicRSchemaForms", ex);
            }

            return serviceResponse;
        }

        /// <summary>
        /// Fetches one form by its id; the id is an int, so it needs no escaping in the query.
        /// </summary>
        public async Task<ElrappRSchemaResponse> GetRSchemaForm(int elrappRSchemaId)
        {
            ElrappRSchemaResponse serviceResponse = null;

            try
            {
                var address = new Uri($"{ApiUrl}/GetRSchemaForm?vehicleNumber={CurrentVehicleNumber}&elrappRSchemaId={elrappRSchemaId}");
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<ElrappRSchemaResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not get elrapp rschema form: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetRSchemaForm", ex);
            }

            return serviceResponse;
        }

        /// <summary>
        /// The vehicle number is the only query parameter for this request.
        /// </summary>
        public async Task<ElrappMetadataResponse> GetElrappMetadata()
        {
            ElrappMetadataResponse serviceResponse = null;

            try
            {
                var address = new Uri($@"{ApiUrl}/GetElrappMetadata?vehicleNumber={CurrentVehicleNumber}");
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<ElrappMetadataResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not get elrapp metadata: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetElrappMetadata", ex);
            }

            return serviceResponse;
        }

        /// <summary>
        /// The server route is GetContracts, not the method's own name, so searches for the
        /// endpoint should use that route.
        /// </summary>
        public async Task<ElrappContractsResponse> GetElrappContracts()
        {
            ElrappContractsResponse serviceResponse = null;

            try
            {
                var address = new Uri($@"{ApiUrl}/GetContracts?vehicleNumber={CurrentVehicleNumber}");
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<ElrappContractsResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not get elrapp contracts: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetElrappContracts", ex);
            }

            return serviceResponse;
        }

        /// <summary>
        /// Sends the request object as a UTF-8 JSON body in a POST, while the vehicle number stays
        /// in the query string; SendInspection_Start, SendInspection_Finish and SendElrapp use the
        /// same shape.
        /// </summary>
        public async Task<InspectionDeletionStatusResponse> GetInspectionDeletionStatus(InspectionDeletionStatusRequest request)
        {
            InspectionDeletionStatusResponse serviceResponse = null;

            try
            {
                var address = new Uri(ApiUrl + "/GetInspectionDeletionStatus?vehicleNumber=" + CurrentVehicleNumber);
                // Both the StringContent and the response are disposed once the block ends, after
                // the body has already been read into message.
                using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await Client.PostAsync(address, content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<InspectionDeletionStatusResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not poll for inspection deletion status: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetInspectionDeletionStatus", ex);
            }

            return serviceResponse;
        }


        /// <summary>
        /// Marks an inspection as cancelled on the server, for example
        /// an inspection that was not sent through because starting it was cancelled.
        /// </summary>
        /// <param name="uId"></param>
        /// <returns></returns>
        public async Task<CancelledInspectionResponse> SendInspectionAsCancelled(string uId)
        {
            CancelledInspectionResponse serviceResponse = null;

            try
            {
                // uId is concatenated without escaping, so it must already be URL-safe; a '&' or
                // '#' inside it would split or cut off the query.
                var address = new Uri(ApiUrl + "/SetInspectionAsCancelled?vehicleNumber=" + CurrentVehicleNumber + "&uId=" + uId);

                // This state change is sent as a GET, and its reply is deserialized the same way
                // as the read calls.
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<CancelledInspectionResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not set inspection as cancelled: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in SendInspectionAsCancelled", ex);
            }

            return serviceResponse;
        }


        public async Task<StartedInspectionResponse> GetStartedInspection()
        {
            StartedInspectionResponse serviceResponse = null;
            
            try
            {
                // The endpoint name is plural, but the body is deserialized into a single
                // StartedInspectionResponse object.
                var address = new Uri($@"{ApiUrl}/GetStartedInspections?vehicleNumber={CurrentVehicleNumber}");
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<StartedInspectionResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not get started inspection: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetStartedInspection", ex);
            }

            return serviceResponse;
        }

        /// <summary>
        /// Start and finish share StartOrFinishInspectionResponse; they differ only in request
        /// type, endpoint and log text.
        /// </summary>
        public async Task<StartOrFinishInspectionResponse> SendInspection_Start(StartInspectionRequest request)
        {
            StartOrFinishInspectionResponse serviceResponse = null;

            try
            {
                var address = new Uri(ApiUrl+ "/StartInspection?vehicleNumber=" + CurrentVehicleNumber);
                using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await Client.PostAsync(address, content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<StartOrFinishInspectionResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not send / start inspection: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in SendInspection_Start", ex);
            }

            return serviceResponse;
        }

        public async Task<StartOrFinishInspectionResponse> SendInspection_Finish(FinishInspectionRequest request)
        {
            StartOrFinishInspectionResponse serviceResponse = null;

            try
            {
                var address = new Uri(ApiUrl + "/FinishInspection?vehicleNumber=" + CurrentVehicleNumber);
                using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await Client.PostAsync(address, content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<StartOrFinishInspectionResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not send / finish inspection: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in SendInspection_Finish", ex);
            }

            return serviceResponse;
        }

        public async Task<AddOrUpdateElrappResponse> SendElrapp(AddOrUpdateElrappRequest request)
        {
            AddOrUpdateElrappResponse serviceResponse = null;

            try
            {
                var address = new Uri(ApiUrl + "/AddOrUpdateElrappSchema?vehicleNumber=" + CurrentVehicleNumber);
                using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await Client.PostAsync(address, content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<AddOrUpdateElrappResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not create elrapp: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in SendElrapp", ex);
            }

            return serviceResponse;
        }

        /// <summary>
        /// filename and mimeType go into the query escaped; filename is also the multipart file
        /// name the server sees, and mimeType the file part's content type.
        /// </summary>
        public async Task<UploadElrappAttachmentResponse> UploadElrappAttachment(int elrappRSchemaId, string filename, Byte[] filedata, int? attahcmentCategoryId, string mimeType)
        {
            UploadElrappAttachmentResponse uploadElrappAttachmentResponse = null;
            try
            {
                string query = $@"{ApiUrl}/UploadElrappAttachment?vehicleNumber={CurrentVehicleNumber}&elrappRSchemaId={elrappRSchemaId}&fileName={Uri.EscapeDataString(filename)}&mimeType={Uri.EscapeDataString(mimeType)}";
                
                // A null category leaves attachmentCategoryId out of the query entirely instead of
                // sending an empty value; for example, 7 appends &attachmentCategoryId=7.
                if (attahcmentCategoryId.HasValue)
                {
                    query += $@"&attachmentCategoryId={attahcmentCategoryId}";
                }
                
                var address = new Uri(query);

                // The raw bytes are wrapped in a MemoryStream and sent as a single part named
                // elrappattachment.
                var content = new MultipartFormDataContent();
                var fileContent = new StreamContent(new System.IO.MemoryStream(filedata));
                // MediaTypeHeaderValue.Parse throws FormatException for a string that is not a
                // valid media type, and the catch turns that into a null result; a null filename
                // or mimeType already throws earlier, from Uri.EscapeDataString.
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(mimeType);
                content.Add(fileContent, "elrappattachment", filename);

                // Disposing the multipart content also disposes the file part and its
                // MemoryStream.
                using (content)
                using (HttpResponseMessage response = await Client.PostAsync(address, content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        uploadElrappAttachmentResponse = JsonConvert.DeserializeObject<UploadElrappAttachmentResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not upload elrapp attachment: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in UploadElrappAttachment", ex);
            }

            return uploadElrappAttachmentResponse;
        }

        /// <summary>
        /// Signature for ClosestVSRDataReceived handlers; the argument is null when the lookup did
        /// not succeed.
        /// </summary>
        public delegate void ClosestVSRDataReceivedHandler(VSRDataModel vsrDataModel);
        /// <summary>
        /// Raised by GetClosestVSRData on every call, whether or not the lookup succeeded, and
        /// always before the callback.
        /// </summary>
        public event ClosestVSRDataReceivedHandler ClosestVSRDataReceived;

        /// <summary>
        /// <para>Returns the nearest Road reference for a particular position.</para>
        /// <para>Both on callback argument and the event ClosestVSRDataReceived - both are called when successfull and on error</para>
        /// </summary>
        /// <param name="ns"></param>
        /// <param name="ew"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public async Task<VSRDataModel> GetClosestVSRData(double ns, double ew, Action<VSRDataModel> callback = null)
        {
            // All HTTP and exception handling happens inside GetClosestRoadReference, so this
            // method only interprets the response object it gets back.
            ClosestRoadReferenceResponse serviceResponse = await GetClosestRoadReference(ns, ew);

            // Success needs both a non-null response and Code equal to AppServiceCode.Ok; a
            // deserialized response with any other code takes the failure branch.
            if (serviceResponse != null && serviceResponse.Code == AppServiceCode.Ok)
            {
                // Handlers run synchronously here, before the callback and before the awaiting
                // caller resumes.
                ClosestVSRDataReceived?.Invoke(serviceResponse.VSRData);
                callback?.Invoke(serviceResponse.VSRData);
            }
            else
            {
                logger.LogMessage(LogSeverity.Error, $"Failed to get Closest VSR Data");
                ClosestVSRDataReceived?.Invoke(null);
                callback?.Invoke(null);
            }

            // The return value is taken from the response regardless of Code, so for a non-Ok
            // response that carries VSRData the caller gets that data while the event and callback
            // received null.
            return serviceResponse?.VSRData;
        }

        /// <summary>
        /// <para>Returns the nearest Road refernece for a particular position</para>
        /// </summary>
        /// <param name="ns"></param>
        /// <param name="ew"></param>
        /// <returns></returns>
        public async Task<ClosestRoadReferenceResponse> GetClosestRoadReference(double ns, double ew)
        {
            ClosestRoadReferenceResponse serviceResponse = null;

            try
            {
                // Coordinates use the invariant culture, as in GetBasicRSchemaForms.
                Uri address = new Uri(ApiUrl + "/GetClosestRoadReference?vehicleNumber=" + CurrentVehicleNumber + "&ns=" + ns.ToString(CultureInfo.InvariantCulture) + "&ew=" + ew.ToString(CultureInfo.InvariantCulture));

                // Separate client with a 20 second timeout as the road reference lookup can take some time.
                using (HttpClient trafikkenClient = new HttpClient())
                {
                    trafikkenClient.Timeout = TimeSpan.FromSeconds(20);
                    // This client is created and disposed for each call, so the inherited Client
                    // and its settings are not used for this request.
                    using (HttpResponseMessage response = await trafikkenClient.GetAsync(address))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var message = await response.Content.ReadAsStringAsync();
                            serviceResponse = JsonConvert.DeserializeObject<ClosestRoadReferenceResponse>(message);
                        }
                        else
                        {
                            logger.LogMessage(LogSeverity.Error, $"Could not get closest road reference: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetClosestRoadReference", ex);
            }

            return serviceResponse;
        }

        public async Task<ProcessListsResponse> GetInspectionProcessLists()
        {
            ProcessListsResponse serviceResponse = null;

            try
            {
                // The failure log below carries only the reason phrase without the response body,
                // and the exception log uses the label GetProcessLists.
                var address = new Uri(ApiUrl + "/GetInspectionProcessLists?vehicleNumber=" + CurrentVehicleNumber);
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<ProcessListsResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not get Processlists: {response.ReasonPhrase}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetProcessLists", ex);
            }

            return serviceResponse;
        }

        /// <summary>
        /// Should be called after login (not null vehiclenumber) or
        /// if localizationhelper culture is changed
        /// </summary>
        /// <returns></returns>
        public async Task<InspectionSelectableConditionsResponse> GetSelectableConditions()
        {
            InspectionSelectableConditionsResponse serviceResponse = null;

            try
            {
                // Get culture for endpoint parameter
                string culture = Thread.CurrentThread.CurrentUICulture.Name;

                string uri = ApiUrl + "/GetInspectionSelectableConditions?vehicleNumber=" + CurrentVehicleNumber + "&culture=" + culture;
                var address = new Uri(uri);
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        serviceResponse = JsonConvert.DeserializeObject<InspectionSelectableConditionsResponse>(message);
                    }
                    else
                    {
                        // As in GetInspectionProcessLists, only the reason phrase is logged on a
                        // failure status, not the body.
                        logger.LogMessage(LogSeverity.Error, $"Could not get selectable conditions: {response.ReasonPhrase}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in GetSelectableConditions", ex);
            }
            return serviceResponse;
        }
    }
}
