/*
 * Uploads one action point image to the ActionPointsService through this class's own HttpClient.
 * The identifiers go in the query string and the image bytes go as a multipart form part.
 * SetServiceUrl must run before UploadActionPointImage, because the address is built from the
 * stored apiUrl. CurrentVehicleNumber is read again on each upload. Any failure is logged and
 * reported to the caller as a null response.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CytaRix.Logging;
using FenreTor.AppService.RestServices.ActionPoints;

namespace FenreTor.AppService.RestServices.Clients
{
	public class ActionPointsServiceClient
	{
        /// <summary>
        /// Used in both the failure branch and the catch block without a null check, so it must be
        /// non-null for failures to be logged.
        /// </summary>
        private ILogger logger;
        /// <summary>
        /// Inserted unescaped as the vehicleNumber query value on each upload; a null value
        /// produces an empty parameter.
        /// </summary>
        public string CurrentVehicleNumber { get; set; }

        /// <summary>
        /// Created once per instance with a 30 second timeout; when a request times out, the
        /// resulting TaskCanceledException is caught in the upload method.
        /// </summary>
        private HttpClient client;
        private string apiUrl;
        
        public ActionPointsServiceClient(ILogger logger)
        {
            //Fix: You should reuse HttpClient since each instance establishes a new
            //connection and can lead to port exhaustion which will lead to an 
            //Connection Refused exception.

            client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(30);
            this.logger = logger;
        }

        public void SetServiceUrl(string serviceBaseUrl)
        {
            apiUrl = $@"{serviceBaseUrl}api/ActionPointsService";
        }

        public async Task<AddActionPointImageResponse> UploadActionPointImage(AddActionPointImageRequest addImageRequest, byte[] image)
        {
            AddActionPointImageResponse addActionPointImageResponse = null;

            try
            {
                // ImageType is sent as its numeric value through the int cast, and none of the
                // interpolated values are escaped.
                var address = new Uri($"{apiUrl}/UploadActionPointImage?vehicleNumber={CurrentVehicleNumber}&actionPointId={addImageRequest.ActionPointId}&guid={addImageRequest.Uid}&imageType={(int)addImageRequest.ImageType}");

                var content = new MultipartFormDataContent();
                var fileContent = new StreamContent(new System.IO.MemoryStream(image));
                // The file part's content type is set to multipart/form-data, and its file name is
                // always image.jpg whatever the bytes hold.
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                content.Add(fileContent, "apimage", "image.jpg");

                // Disposing the multipart content also disposes the file part and the MemoryStream
                // it wraps.
                using (content)
                using (HttpResponseMessage response = await client.PostAsync(address, content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var message = await response.Content.ReadAsStringAsync();
                        addActionPointImageResponse = JsonConvert.DeserializeObject<AddActionPointImageResponse>(message);
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, $"Could not upload image: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in UploadActionPointImage", ex);
            }

            // Null unless a success status was received and its body deserialized.
            return addActionPointImageResponse;
        }
	}
}
