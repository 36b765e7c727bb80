using System;

namespace FenreTor.AppService.RestServices
{
    /// <summary>
    /// Base for requests that carry the client's send time.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Timestamp from the client when the request is sent. The timestamp should
        /// be in UTC.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// Base for every response. Code and Message are also filled locally by HandleResponse when the
    /// server returns 400, 401 or 500.
    /// </summary>
    public class AppServiceResponse
    {
        public AppServiceCode Code { get; set; }
        public string Message { get; set; }
    }
}
