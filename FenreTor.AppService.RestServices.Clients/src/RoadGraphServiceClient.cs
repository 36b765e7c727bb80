/*
 * Downloads the road graph data around a position into a stream supplied by the caller, optionally
 * reporting progress as a fraction from 0 to 1. The request goes through the inherited Client.
 * Progress reporting relies on the CopyToAsync extension in StreamExtensions, whose cumulative
 * byte counts are turned into ratios against the Content-Length header.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using CytaRix.Logging;

namespace FenreTor.AppService.RestServices.Clients
{
    public class RoadGraphServiceClient : ServiceClientBase
    {
        private ILogger logger;
        public string CurrentVehicleNumber { get; set; }

        protected override string ControllerName => "RoadGraphService";

        public RoadGraphServiceClient(ILogger logger) : base(60)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Call a Download method on the RoadGraphServiceController.
        /// The destination stream should be used to stream the content into local storage. 
        /// Returns the content length on success, 1 when the length is unknown or no progress is given, and 0 on failure.
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="ns"></param>
        /// <param name="ew"></param>
        /// <param name="radius"></param>
        /// <param name="destination"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<long> DownloadRoadGraphArea(IProgress<double> progress, double ns, double ew, double radius, System.IO.Stream destination, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                Uri uri = new Uri(ApiUrl + "/DownloadRoadGraphArea?vehicleNumber=" + CurrentVehicleNumber + "&ns=" + ns.ToString(CultureInfo.InvariantCulture) + "&ew=" + ew.ToString(CultureInfo.InvariantCulture) + "&radius=" + radius.ToString(CultureInfo.InvariantCulture));

                // GetAsync without a completion option buffers the whole response before
                // returning, so the copy below reads from memory and cancellationToken does not
                // stop the transfer itself.
                using (HttpResponseMessage response = await Client.GetAsync(uri))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Null when the server sends no Content-Length header, for example with
                        // chunked transfer encoding.
                        long? contentLength = response.Content.Headers.ContentLength;

                        using (var download = await response.Content.ReadAsStreamAsync())
                        {
                            // Without a progress sink or a known length there is nothing to scale
                            // against, so the built-in Stream.CopyToAsync is used, which does not
                            // receive cancellationToken.
                            if (progress == null || !contentLength.HasValue)
                            {
                                await download.CopyToAsync(destination);
                                return 1;
                            }

                            // Turns each cumulative byte count into a fraction: 40960 of 81920
                            // bytes reports 0.5. Progress<long> posts its callbacks through the
                            // SynchronizationContext captured here, so some reports may arrive
                            // after the copy has returned.
                            var relativeProgress = new Progress<long>(totalBytes => { progress.Report((float)totalBytes / contentLength.Value); });

                            // The four-argument call resolves to the StreamExtensions overload,
                            // copying in 81920-byte chunks and observing cancellationToken.
                            await download.CopyToAsync(destination, 81920, relativeProgress, cancellationToken);

                            // Reports completion explicitly, so the sink sees 1 even if the posted
                            // chunk reports have not run yet.
                            progress.Report(1);
                        }
                        // A successful body with a Content-Length of 0 also returns 0, the same
                        // value that signals failure.
                        return contentLength.Value;
                    }
                    logger.LogMessage(LogSeverity.Error, $"Could not download road data: {response.ReasonPhrase}. {response.Content.ReadAsStringAsync().Result}");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                logger.LogException("Error in DownloadRoadGraphArea", ex);
                // Cancellation through cancellationToken also ends up here and returns 0.
                return 0;
            }
        }
    }
}
