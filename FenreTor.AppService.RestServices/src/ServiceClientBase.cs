/*
 * Shared base for REST clients. Each subclass gives a ControllerName and builds on one HttpClient.
 * SetServiceUrl must run before any request is built, because it forms the ApiUrl that every route
 * starts with. CreateGetRequest and CreatePostRequest build messages that carry query parameters,
 * a JSON body and session headers; sending them through Client is left to the caller.
 * HandleResponse then turns the HTTP reply into a typed AppServiceResponse, mapping three error
 * statuses to codes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace FenreTor.AppService.RestServices
{
    public abstract class ServiceClientBase
    {
        public HttpClient Client { get; private set; }
        public string ApiUrl { get; set; }
        /// <summary>
        /// When this is set, every built request carries the session headers; when it is null, no
        /// session header is sent at all.
        /// </summary>
        public Guid? CurrentSessionToken { get; set; }
        protected abstract string ControllerName { get; }

        public ServiceClientBase(int timeoutSeconds = 30)
        {
            Client = CreateHttpClient(timeoutSeconds);

            // This OR adds TLS 1.0, 1.1 and 1.2 to the protocols already enabled for the whole
            // process. Repeating it for each new client changes nothing further.
            System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        protected HttpClient CreateHttpClient(int timeoutSeconds)
        {
            // The callback accepts a certificate only when the platform check reports
            // SslPolicyErrors.None; any reported error makes it return false.
            var httpClientHandler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (HttpRequestMessage sender, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicy) =>
                {
                    // If the initial policy check returns success, we're good.
                    if (sslPolicy == SslPolicyErrors.None)
                        return true;

                    bool isTrusted = false;

                    return isTrusted;
                }
            };
            // Timeout comes from the constructor and defaults to 30 seconds; a request still
            // running after that is cancelled by HttpClient.
            return new HttpClient(httpClientHandler) { Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
        }

        public void SetServiceUrl(string serviceBaseUrl)
        {
            // No slash is added before "api/", so the base must end with "/". For example, "srv/"
            // with ControllerName "Inspections" gives "srv/api/Inspections".
            ApiUrl = serviceBaseUrl + "api/" + ControllerName;
        }

        protected HttpRequestMessage CreateGetRequest(string operationName, Guid? eventSessionToken = null, params KeyValuePair<string, object>[] parameters)
        {
            // A GET never has a body, so null is passed for the content.
            return CreateRequest(HttpMethod.Get, operationName, null, eventSessionToken, parameters);
        }

        protected HttpRequestMessage CreatePostRequest(string operationName, string operationRequestJsonContent = null, Guid? eventSessionToken = null, params KeyValuePair<string, object>[] parameters)
        {
            return CreateRequest(HttpMethod.Post, operationName, operationRequestJsonContent, eventSessionToken, parameters);
        }


        /// <summary>
        /// Route example: operation "Find" with ("id", 5) and ("lat", 1.5) gives ApiUrl +
        /// "/Find?id=5&amp;lat=1.5". With no parameters, params is an empty array and no "?" is
        /// added.
        /// </summary>
        private HttpRequestMessage CreateRequest(HttpMethod method, string operationName, string operationRequestJsonContent = null, Guid? eventSessionToken = null, params KeyValuePair<string, object>[] parameters)
        {
            var route = ApiUrl + "/" + operationName;
            if (parameters.Any())
            {
                // Invariant culture keeps numbers and dates stable across device locales. For
                // example, 1.5 stays "1.5" and does not become "1,5". Keys go as given; values
                // are escaped, so '&', '=', '#', '+' and '%' in a value reach the server as given.
                var parameterStrings = parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
                route += "?";
                route += string.Join("&", parameterStrings);
            }

            // Uri needs an absolute address here, which depends on SetServiceUrl having set
            // ApiUrl.
            var url = new Uri(route);
            var request = new HttpRequestMessage(method, url);

            if (CurrentSessionToken != null)
            {
                request.Headers.Add("Session-Token", CurrentSessionToken.ToString());
                // Event-Session-Token falls back to the current token. When CurrentSessionToken is
                // null, the eventSessionToken argument is ignored.
                request.Headers.Add("Event-Session-Token", (eventSessionToken ?? CurrentSessionToken).ToString());
            }

            // Null, empty or whitespace-only JSON leaves the request with no body at all.
            if (!string.IsNullOrWhiteSpace(operationRequestJsonContent))
            {
                request.Content = new StringContent(operationRequestJsonContent, Encoding.UTF8, "application/json");
            }

            return request;
        }

        /// <summary>
        /// The body is always read as a string first. It is either deserialized on success or used
        /// as the error Message.
        /// </summary>
        protected async Task<T> HandleResponse<T>(HttpResponseMessage response) where T : AppServiceResponse, new()
        {
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(responseContent);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // 401, 400 and 500 each produce a fresh T that carries only the Code and the raw
                // body text.
                return new T { Code = AppServiceCode.Unauthorized, Message = responseContent };
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                return new T { Code = AppServiceCode.InvalidRequest, Message = responseContent };
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                return new T { Code = AppServiceCode.InternalError, Message = responseContent };
            }
            else
            {
                // Any other failing status, such as 404 or 503, gives null, so callers must check
                // for null before reading Code.
                return null;
            }
        }
    }
}
