/*
 * Results of HTTP calls: either the status and raw body with an error text, or the status and
 * error with the body already deserialized into T.
 */
using System.Net;
using System.Net.Http;

namespace RenveTecCommon.Response
{
    public class HttpResponse
    {
        public HttpStatusCode Status { get; set; }
        public HttpContent Content { get; set; }
        public string Error { get; set; }
    }

    public class HttpResponseConverted<T>
    {
        public HttpStatusCode Status { get; set; }
        public string Error { get; set; }
        public T DeserializedContent { get; set; }
    }
}
