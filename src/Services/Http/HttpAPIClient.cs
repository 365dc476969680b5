/*
 * Sends HTTP requests to the configured fiscal service and returns the response body, turning
 * error statuses into T88RequestException. The base address is built once from the Host and Port
 * settings. The generic SendRequest serializes the request object to JSON, calls the string
 * overload, deserializes the reply, and maps transport failures to DeviceException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Extension;
using Resto.Front.Api.DrabeDex.Services.Cfg;

namespace Resto.Front.Api.DrabeDex.Services.Http
{
    internal class HttpAPIClient : IHttpAPIClient, IDisposable {
        private readonly HttpClient _httpClient;

        public HttpAPIClient(HttpClient httpClient, SettingsService settingsService) {
            var uriBuilder = new UriBuilder(settingsService.Host) { Port = settingsService.Port };

            _httpClient = httpClient;
            _httpClient.BaseAddress = uriBuilder.Uri;
        }

        public string SendRequest(string endpoint, HttpMethod method, string parameters = null, string requestId = null) {
            PluginLog.StartMethod(PluginContext.Log);
            PluginLog.DebugInfo(PluginContext.Log, $"Endpoint: {endpoint}\n method: {method}\n parameters: {parameters}\n requestId: {requestId}");

            var requestMessage = new HttpRequestMessage(method, endpoint);
            // The RequestId header is sent only when an id is given.
            if (!string.IsNullOrEmpty(requestId)) {
                requestMessage.Headers.Add("RequestId", requestId);
            }

            if (parameters != null) {
                // StringContent sends the text as UTF-8 with a text/plain content type.
                requestMessage.Content = new StringContent(parameters);
            }

            Task<HttpResponseMessage> task = _httpClient.SendAsync(requestMessage);
            // GetResult rethrows network failures unwrapped, so the HttpRequestException catch in
            // the generic overload sees them.
            task.GetAwaiter().GetResult();
            Task<string> contentTask = task.Result.Content.ReadAsStringAsync();
            contentTask.GetAwaiter().GetResult();
            
            string content = contentTask.Result;
            // For a failed status the body is read as an Error object and thrown with the status
            // code, so callers never receive error content as a result.
            if (!task.Result.IsSuccessStatusCode) {
                Error error = JsonConvert.DeserializeObject<Error>(content);
                PluginLog.DebugError(PluginContext.Log, $"Request error: {error}");
                throw new T88RequestException(task.Result.StatusCode, error);
            }

            PluginLog.DebugInfo(PluginContext.Log, "Request result: " + content);
            PluginLog.FinishMethod(PluginContext.Log);
            return content;
        }

        public T SendRequest<T, K>(string endpoint, HttpMethod method, K parameters = null, string requestId = null)
            where T : class
            where K : class {
            try {
                // A null parameters object still serializes to the text null, so this overload
                // always sends a body.
                return JsonExtension.DeserializeFromJson<T>(SendRequest(endpoint, method, parameters.SerializeToJson(), requestId));
            }
            catch (HttpRequestException e) {
                PluginLog.DebugError(PluginContext.Log, $"Request failed: {endpoint}, " + e.Message, e);
                throw new DeviceException();
            }
        }

        public void Dispose() {
            _httpClient.Dispose();
        }
    }
}
