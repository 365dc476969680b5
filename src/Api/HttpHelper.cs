/*
 * Wraps one HttpClient, bound to a host and port, for calls to the invoice service. The string
 * SendRequest blocks while it sends and reads, and adds an optional RequestId header and a body.
 * It turns a non-success status into T88RequestException carrying the parsed error body. The
 * generic overload serializes the parameter object to JSON, calls the string overload and
 * deserializes the reply to T. Dispose releases the client, so the helper cannot send after it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api.DrabeDex.Api.Models;

namespace Resto.Front.Api.DrabeDex.Api
{
    internal class HttpHelper : IDisposable
    {
        private readonly HttpClient httpClient;

        private string Host { get; set; }
        private int Port { get; set; }

        public HttpHelper(string host, int port)
        {
            Host = host;
            Port = port;
            UriBuilder hostUri = new UriBuilder(host)
            {
                Port = port
            };


            httpClient = new HttpClient {BaseAddress = hostUri.Uri};
        }

        public string SendRequest(string endpoint, HttpMethod method, string parameters = null, string requestId = null)
        {
            Helpers.Log.Info($"Send Request:\n endpoint: {endpoint}\n method: {method}\n parameters: {parameters}\n requestId: {requestId}");

            var request = new HttpRequestMessage(method, endpoint);
            
            if (!string.IsNullOrEmpty(requestId))
                request.Headers.Add("RequestId", requestId);
            // The body is added only for non-null parameters; StringContent sends it with a
            // text/plain UTF-8 content type.
            if(parameters != null)
                request.Content = new StringContent(parameters);

            // Blocks on the async call. GetResult rethrows a failure as itself, so an
            // HttpRequestException reaches the caller unwrapped.
            Task<HttpResponseMessage> httpResult = httpClient.SendAsync(request);
            httpResult.GetAwaiter().GetResult();
            Task<string> contentTask = httpResult.Result.Content.ReadAsStringAsync();
            contentTask.GetAwaiter().GetResult();
            string resultBody = contentTask.Result;

            // The body is read before the status is checked, so error replies are parsed as Error
            // JSON; a body that is not valid JSON makes DeserializeObject throw instead of
            // T88RequestException.
            if (!httpResult.Result.IsSuccessStatusCode)
            {
                var errorResult = JsonConvert.DeserializeObject<Api.Models.Error>(resultBody);
                Log.Error($"Request error: {errorResult}");
                throw new T88RequestException(httpResult.Result.StatusCode, errorResult);
            }

            Log.Info($"Request result: {resultBody}");
            return resultBody;
        }

        /// <summary>
        /// A null K still produces a body, because serializing null yields the text "null", which
        /// is non-null at the check above.
        /// </summary>
        public T SendRequest<T,K>(string endpoint, HttpMethod method, K parameters = null, string requestId = null)
            where T : class
            where K : class
        {
            try
            {
                var dataInJson = JsonHelper.SerializeToJson(parameters);
                string resultInJson = SendRequest(endpoint, method, dataInJson, requestId);
                return JsonHelper.DeserializeFromJson<T>(resultInJson);
            }
            catch (HttpRequestException e)
            {
                // Only transport failures become DeviceException; T88RequestException and JSON
                // errors pass through to the caller unchanged.
                Log.Error("Request failed: " + endpoint + ", " + e.Message, e);
                throw new DeviceException();
            }
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
