/*
 * Contract that sends a request to an endpoint with optional parameters and request id, and
 * returns either raw text or a typed object.
 */
using System.Net.Http;

namespace Resto.Front.Api.DrabeDex.Services.Http
{
    internal interface IHttpAPIClient {
        string SendRequest(string endpoint, HttpMethod method, string parameters = null, string requestId = null);

        T SendRequest<T, K>(string endpoint, HttpMethod method, K parameters = null, string requestId = null)
            where T : class
            where K : class;
    }
}
