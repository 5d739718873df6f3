/*
 * Reads and changes licence data at a remote JSON service on behalf of a user ID. Each public
 * method first makes sure an auth suffix is cached, fetching it once from a token server, then
 * appends it to a resource path on the data client. Both HTTP clients share one handler and the
 * proxy detected in the constructor. Every request is started under the current Windows identity
 * with execution-context flow suppressed, and awaited only after those scopes close. Any failure
 * ends in a logged error or a null result, never an exception from a status code.
 */
namespace Ixrero.Lesen.Utils
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;

    using Ixrero.Lesen.Domain;

    using log4net;

    using Newtonsoft.Json;

    /// <summary>
    /// The rest client.
    /// </summary>
    public class RestClient
    {
        #region Static Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(RestClient));

        #endregion

        #region Fields

        /// <summary>
        /// Sends data requests; its Accept header is shared state that GetJsonResponse sets and the
        /// hardware-ID methods clear.
        /// </summary>
        private readonly HttpClient firebaseClient;

        /// <summary>
        /// Used only to fetch the auth token.
        /// </summary>
        private readonly HttpClient ixreroClient;

        /// <summary>
        /// Holds the whole query suffix ".json?auth=&lt;token&gt;", so callers append it straight
        /// after a path. Once non-empty it is reused for this instance, even when a later call
        /// passes a different uid.
        /// </summary>
        private string token;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RestClient"/> class.
        /// </summary>
        public RestClient()
        {
            // One handler backs both clients, so the proxy and credential settings below apply to
            // both.
            var httpClientHandler = new HttpClientHandler { UseDefaultCredentials = true };

            var uri = new Uri("http://google.com");
            // GetProxy returns the given URI unchanged when no proxy applies, so a different
            // result means a proxy is configured.
            var proxyUri = WebRequest.DefaultWebProxy.GetProxy(uri);
            if (proxyUri != uri)
            {
                // Replaces the process-wide default proxy with one that bypasses local addresses
                // and authenticates as the logged-on user.
                WebRequest.DefaultWebProxy = new WebProxy(proxyUri, true) { UseDefaultCredentials = true };
                httpClientHandler.UseProxy = true;
                httpClientHandler.Proxy = WebRequest.DefaultWebProxy;
            }

            this.firebaseClient = new HttpClient(httpClientHandler) { BaseAddress = new Uri(Properties.Settings.Default.FirebaseUrl) };
            this.ixreroClient = new HttpClient(httpClientHandler) { BaseAddress = new Uri(Properties.Settings.Default.TokenServerUrl) };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the suffix ".json?auth=" followed by the raw response body, so a body of abc
        /// gives ".json?auth=abc"; returns null on a non-success status.
        /// </summary>
        private async Task<string> GenerateToken(string uid)
        {
            HttpResponseMessage response;
            Task<HttpResponseMessage> responseTask;
            using (WindowsIdentity.GetCurrent().Impersonate())
            {
                // Only starting the request sits inside these scopes; the flow-suppression scope
                // must end on the thread that began it, so awaiting inside it would break that
                // rule.
                using (ExecutionContext.SuppressFlow())
                {
                    responseTask = this.ixreroClient.GetAsync("token.php?id=" + uid);
                }
            }

            // Awaited after both scopes have been disposed, so the continuation may run on another
            // thread.
            response = await responseTask;

            if (!response.IsSuccessStatusCode)
            {
                Log.ErrorFormat("Error at getting token: {0} - {1}", response.StatusCode, response.Content);
                return null;
            }

            using (var content = await response.Content.ReadAsStreamAsync())
            {
                return ".json?auth=" + new System.IO.StreamReader(content).ReadToEnd();
            }
        }

        /// <summary>
        /// Gets the licence by using the user id.
        /// </summary>
        /// <param name="uid">
        /// The uid.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<Licence> GetLicence(string uid)
        {
            // The token is requested lazily with this uid on the first call; if that fails,
            // nothing is cached and the next call tries again.
            if (string.IsNullOrEmpty(this.token))
            {
                this.token = await this.GenerateToken(uid);
                if (string.IsNullOrEmpty(this.token))
                {
                    return null;
                }
            }

            // Builds for example "licences/42.json?auth=abc".
            var json = await this.GetJsonResponse("licences/" + uid + this.token, "application/json");
            if (string.IsNullOrEmpty(json))
            {
                Log.ErrorFormat("Error at getting licence: Empty json message.");
                return null;
            }

            // A JSON body of null gives a null licence; a body that does not match the type makes
            // Json.NET throw.
            return JsonConvert.DeserializeObject(json, typeof(Licence)) as Licence;
        }

        /// <summary>
        /// The get settings.
        /// </summary>
        /// <param name="uid">
        /// The uid.
        /// </param>
        /// <returns>
        /// The <see cref="FirebaseSettings"/>.
        /// </returns>
        public async Task<FirebaseSettings> GetSettings(string uid)
        {
            if (string.IsNullOrEmpty(this.token))
            {
                this.token = await this.GenerateToken(uid);
                if (string.IsNullOrEmpty(this.token))
                {
                    return null;
                }
            }

            // Reads the shared settings node, which does not depend on the uid apart from the
            // token.
            var json = await this.GetJsonResponse("settings" + this.token, "application/json");
            if (string.IsNullOrEmpty(json))
            {
                // Unlike GetLicence, an empty or failed response returns null without its own log
                // entry.
                return null;
            }

            return JsonConvert.DeserializeObject(json, typeof(FirebaseSettings)) as FirebaseSettings;
        }

        /// <summary>
        /// Posts a hardware id by using user id.
        /// </summary>
        /// <param name="uid">
        /// The uid.
        /// </param>
        /// <param name="hardwareId">
        /// The hardware id.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<string> PostHardwareId(string uid, string hardwareId)
        {
            if (string.IsNullOrEmpty(this.token))
            {
                this.token = await this.GenerateToken(uid);
                if (string.IsNullOrEmpty(this.token))
                {
                    return null;
                }
            }

            // Removes the Accept value left on the shared default headers by GetJsonResponse.
            this.firebaseClient.DefaultRequestHeaders.Accept.Clear();

            HttpResponseMessage response;
            Task<HttpResponseMessage> responseTask;
            using (WindowsIdentity.GetCurrent().Impersonate())
            {
                using (ExecutionContext.SuppressFlow())
                {
                    // The body is the hardware ID wrapped in double quotes, so the service
                    // receives it as a JSON string value.
                    responseTask =
                        this.firebaseClient.PostAsync(
                            "licences/" + uid + "/hardwareIds" + this.token,
                            new StringContent("\"" + hardwareId + "\""));
                }
            }

            response = await responseTask;

            // On success the raw response body is returned as text, without parsing.
            if (response.IsSuccessStatusCode)
            {
                using (var content = await response.Content.ReadAsStreamAsync())
                {
                    return new System.IO.StreamReader(content).ReadToEnd();
                }
            }

            Log.ErrorFormat("Error at posting HardwareId: {0} - {1}", response.StatusCode, response.Content);
            return null;
        }

        /// <summary>
        /// Deletes a hardware id from the licence by uing the user id.
        /// </summary>
        /// <param name="uid">
        /// The uid.
        /// </param>
        /// <param name="hardwareId">
        /// The hardware id.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<string> DeleteHardwareId(string uid, string hardwareId)
        {
            if (string.IsNullOrEmpty(this.token))
            {
                this.token = await this.GenerateToken(uid);
                if (string.IsNullOrEmpty(this.token))
                {
                    return null;
                }
            }

            // Same header reset as in PostHardwareId, since the headers are shared by every
            // request on this client.
            this.firebaseClient.DefaultRequestHeaders.Accept.Clear();

            HttpResponseMessage response;
            Task<HttpResponseMessage> responseTask;
            using (WindowsIdentity.GetCurrent().Impersonate())
            {
                using (ExecutionContext.SuppressFlow())
                {
                    // The hardware ID is placed as a path segment, so it must be the key of the
                    // child node to remove, for example
                    // "licences/42/hardwareIds/k1.json?auth=abc".
                    responseTask =
                        this.firebaseClient.DeleteAsync("licences/" + uid + "/hardwareIds/" + hardwareId + this.token);
                }
            }

            response = await responseTask;

            if (response.IsSuccessStatusCode)
            {
                using (var content = await response.Content.ReadAsStreamAsync())
                {
                    return new System.IO.StreamReader(content).ReadToEnd();
                }
            }

            Log.ErrorFormat("Error at deleting HardwareId: {0} - {1}", response.StatusCode, response.Content);
            return null;
        }

        /// <summary>
        /// Shared GET helper for the data client; returns the body text, or null after logging when
        /// the status is not a success.
        /// </summary>
        private async Task<string> GetJsonResponse(string uri, string mediaType)
        {
            // Clearing first keeps exactly one Accept value instead of adding another on every
            // call.
            this.firebaseClient.DefaultRequestHeaders.Accept.Clear();
            this.firebaseClient.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mediaType));

            HttpResponseMessage response;
            Task<HttpResponseMessage> responseTask;
            using (WindowsIdentity.GetCurrent().Impersonate())
            {
                using (ExecutionContext.SuppressFlow())
                {
                    responseTask = this.firebaseClient.GetAsync(uri);
                }
            }

            response = await responseTask;

            if (!response.IsSuccessStatusCode)
            {
                Log.ErrorFormat("Error at getting json: {0} - {1}", response.StatusCode, response.Content);
                return null;
            }

            using (var content = await response.Content.ReadAsStreamAsync())
            {
                // The body is read as a whole string; a success with an empty body yields an empty
                // string, which callers treat like a failure.
                return new System.IO.StreamReader(content).ReadToEnd();
            }
        }

        #endregion
    }
}
