using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenveTec.Logic.API
{
    /// <summary>
    /// Base for the API callers: one HttpClient per instance carrying device headers, with helpers
    /// that add the bearer token, retry and deserialize JSON.
    /// </summary>
    internal class BaseAPICaller
    {
        protected readonly HttpClient _HttpClient;
        protected System.Resources.ResourceManager TranslateManager = new System.Resources.ResourceManager(typeof(Translate.Lang));
        // Optional base URL (e.g. http://127.0.0.1:5080) replacing scheme, host and port of every request; unset = production hosts.
        public static Uri ApiBaseOverride = Uri.TryCreate(Environment.GetEnvironmentVariable("RENVETEC_API_BASE"), UriKind.Absolute, out Uri apiBase) ? apiBase : null;
        public static Uri Rebase(Uri uri) => ApiBaseOverride == null ? uri : new UriBuilder(uri) { Scheme = ApiBaseOverride.Scheme, Host = ApiBaseOverride.Host, Port = ApiBaseOverride.Port }.Uri;

        public BaseAPICaller()
        {
            // The device and app headers below go out on every request sent through this client,
            // including retries, since clones inherit client defaults.
            _HttpClient = new HttpClient();
            _HttpClient.DefaultRequestHeaders.Add("OperatingSystem", Device.RuntimePlatform);
            _HttpClient.DefaultRequestHeaders.Add("Device", DeviceInfo.Model);
            _HttpClient.DefaultRequestHeaders.Add("DeviceVersion", DeviceInfo.VersionString);
            _HttpClient.DefaultRequestHeaders.Add("AppVersion", AppInfo.VersionString);
        }

        /// <summary>
        /// Convert a string array in a query with a specific name
        /// </summary>
        /// <param name="name">The name of the query</param>
        /// <param name="arr">The array of parameters with the same name</param>
        /// <returns>A merged query</returns>
        public string GetQueryFromArray(string name, List<string> arr)
        {
            // Values are concatenated without URL encoding, so the caller must pass query-safe
            // strings. An empty list yields an empty string, leaving a trailing "&" or "?" in the
            // callers' URLs.
            IEnumerable<string> queries = arr.Select(p => name + "=" + p);
            return string.Join("&", queries);
        }

        /// <summary>
        /// Convert an int array in a query with a specific name
        /// </summary>
        /// <param name="name">The name of the query</param>
        /// <param name="arr">The array of parameters with the same name</param>
        /// <returns>A merged query</returns>
        public string GetQueryFromIntArray(string name, List<int> arr)
        {
            // Same joining as GetQueryFromArray, for example name "ids" and [3, 7] gives
            // "ids=3&ids=7".
            IEnumerable<string> queries = arr.Select(p => name + "=" + p);
            return string.Join("&", queries);
        }

        /// <summary>
        /// A generic function to request an HTTP get quest and return its body deserialized
        /// </summary>
        /// <typeparam name="T">The deserialized type</typeparam>
        /// <param name="url">The requested url</param>
        /// <returns>A task on the deserialized type</returns>
        public async Task<T> GetRequestAsync<T>(string url)
        {
            // A null response means no access token, external cancellation, a failed clone or the
            // user declining to retry; all of these come back as default(T).
            var response = await GetRequestAsync(url);
            if (response != null && response.Content != null)
            {
                var stringResponse = await response.Content.ReadAsStringAsync();
                // A literal "[]" body is treated as empty and yields default(T) instead of being
                // deserialized, so T need not be a list type.
                if (stringResponse != "[]")
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(stringResponse);
                }
                else
                {
                    return default;
                }
            }
            else
            {
                return default;
            }
        }

        /// <summary>
        /// A generic function to request an HTTP get quest and return its body deserialized as async byte array
        /// </summary>
        /// <param name="url">The requested url</param>
        /// <returns>A task on the deserialized type</returns>
        public async Task<HttpResponseConverted<byte[]>> GetRequestByteAsync(string url)
        {
            var response = await GetRequestAsync(url);
            // A null response is reported as BadRequest with the text "Error", so callers can
            // always read Status and Error.
            HttpResponseConverted<byte[]> responseConverted = new HttpResponseConverted<byte[]>()
            {
                Status = response == null ? HttpStatusCode.BadRequest : response.Status,
                Error = response == null ? "Error" : response.Error,
            };
            if (response != null && response.Content != null)
            {
                // Bytes are read whatever the status code, so a failed download can still carry a
                // body here.
                responseConverted.DeserializedContent = await response.Content.ReadAsByteArrayAsync();
            }
            return responseConverted;
        }

        /// <summary>
        /// A generic function to request an HTTP post quest and return the returned body deserialized
        /// </summary>
        /// <typeparam name="T">The deserialized type</typeparam>
        /// <param name="url">The requested url</param>
        /// <param name="jsonBody">The serialized body of the request</param>
        /// <param name="byteArray">The raw body of the request, used when no JSON body is given</param>
        /// <returns>A task on a HttpResponseConverted with a deserialized type</returns>
        public async Task<HttpResponseConverted<T>> PostRequestAsync<T>(string url, string jsonBody = null, byte[] byteArray = null)
        {
            // With neither a JSON body nor bytes no request is sent, and the result reports
            // BadRequest.
            HttpResponse response = null;
            if (jsonBody != null)
            {
                response = await PostRequestAsync(url, jsonBody);
            }
            else if (byteArray != null)
            {
                response = await PostRequestAsync(url, null, byteArray);
            }
            HttpResponseConverted<T> responseConverted = new HttpResponseConverted<T>()
            {
                Status = response == null ? HttpStatusCode.BadRequest : response.Status,
                Error = response == null ? "Error" : response.Error,
            };
            // Content is deserialized only on 200 OK; other success codes such as 201 or 204 leave
            // DeserializedContent at its default.
            if (response != null && response.Content != null && response.Status == HttpStatusCode.OK)
            {
                var stringResponse = await response.Content.ReadAsStringAsync();
                if (stringResponse != "[]")
                {
                    responseConverted.DeserializedContent = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(stringResponse);
                }
            }
            return responseConverted;
        }

        /// <summary>
        /// A generic function to request an HTTP put quest and return the returned body deserialized
        /// </summary>
        /// <typeparam name="T">The deserialized type</typeparam>
        /// <param name="url">The requested url</param>
        /// <param name="jsonBody">The serialized body of the request</param>
        /// <returns>A task on a HttpResponseConverted with a deserialized type</returns>
        public async Task<HttpResponseConverted<T>> PutRequestAsync<T>(string url, string jsonBody = "") where T : new()
        {
            // The default body "" is sent as an empty JSON string content, whereas a null body
            // sends a PUT with no content at all.
            var response = await PutRequestAsync(url, jsonBody);
            HttpResponseConverted<T> responseConverted = new HttpResponseConverted<T>()
            {
                Status = response == null ? HttpStatusCode.BadRequest : response.Status,
                Error = response == null ? "Error" : response.Error,
            };
            if (response != null && response.Content != null && response.Status == HttpStatusCode.OK)
            {
                var stringResponse = await response.Content.ReadAsStringAsync();
                if (stringResponse != "[]")
                {
                    responseConverted.DeserializedContent = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(stringResponse);
                }
            }
            return responseConverted;
        }

        /// <summary>
        /// A generic function to request an HTTP delete quest and return the returned body deserialized
        /// </summary>
        /// <typeparam name="T">The deserialized type</typeparam>
        /// <param name="url">The requested url</param>
        /// <returns>A task on a HttpResponseConverted with a deserialized type</returns>
        public async Task<HttpResponseConverted<T>> DeleteRequestAsync<T>(string url) where T : new()
        {
            var response = await DeleteRequestAsync(url);
            HttpResponseConverted<T> responseConverted = new HttpResponseConverted<T>()
            {
                Status = response == null ? HttpStatusCode.BadRequest : response.Status,
                Error = response == null ? "Error" : response.Error,
            };
            if (response != null && response.Content != null && response.Status == HttpStatusCode.OK)
            {
                var stringResponse = await response.Content.ReadAsStringAsync();
                if (stringResponse != "[]")
                {
                    responseConverted.DeserializedContent = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(stringResponse);
                }
            }
            return responseConverted;
        }

        /// <summary>
        /// A generic function to request an HTTP get quest
        /// </summary>
        /// <param name="url">The requested url</param>
        /// <returns>A task on an HttpResponse</returns>
        public async Task<HttpResponse> GetRequestAsync(string url, CancellationTokenSource externalTokenSource = null, int timeout = 6000)
        {
            // The token is fetched before every request; without one nothing is sent and null is
            // returned.
            string accessToken = await App.GetAccessToken(true);
            if (accessToken == null)
            {
                return null;
            }
            var req = new HttpRequestMessage(HttpMethod.Get, url);
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // Closing the connection after each request keeps retries from reusing a kept-alive
            // socket.
            req.Headers.ConnectionClose = true; //THIS SHOULD FIX THE HTTP10 POST ERROR WITH IOS

            return await SendRequestAsync(req, externalTokenSource, timeout);
        }

        /// <summary>
        /// A generic function to request an HTTP post quest
        /// </summary>
        /// <param name="url">The requested url</param>
        /// <param name="jsonBody">The serialized body of the request</param>
        /// <param name="byteArray">The raw body of the request, used when no JSON body is given</param>
        /// <returns>A task on an HttpResponse</returns>
        public async Task<HttpResponse> PostRequestAsync(string url, string jsonBody = null, byte[] byteArray = null, CancellationTokenSource externalTokenSource = null, int timeout = 6000)
        {
            string accessToken = await App.GetAccessToken(true);
            if (accessToken == null)
            {
                return null;
            }
            var req = new HttpRequestMessage(HttpMethod.Post, url);
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            req.Headers.ConnectionClose = true; //THIS SHOULD FIX THE HTTP10 POST ERROR WITH IOS
            // A JSON body takes precedence; the raw bytes are sent only when jsonBody is null.
            if (jsonBody != null)
            {
                req.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
            }
            else if (byteArray != null)
            {
                req.Content = new ByteArrayContent(byteArray);
                req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }

            return await SendRequestAsync(req, externalTokenSource, timeout);
        }

        /// <summary>
        /// A generic function to request an HTTP put quest
        /// </summary>
        /// <param name="url">The requested url</param>
        /// <param name="jsonBody">The serialized body of the request</param>
        /// <returns>A task on an HttpResponse</returns>
        public async Task<HttpResponse> PutRequestAsync(string url, string jsonBody, CancellationTokenSource externalTokenSource = null, int timeout = 6000)
        {
            string accessToken = await App.GetAccessToken(true);
            if (accessToken == null)
            {
                return null;
            }
            var req = new HttpRequestMessage(HttpMethod.Put, url);
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            req.Headers.ConnectionClose = true; //THIS SHOULD FIX THE HTTP10 POST ERROR WITH IOS
            if (jsonBody != null)
            {
                req.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
            }

            return await SendRequestAsync(req, externalTokenSource, timeout);
        }

        /// <summary>
        /// A generic function to request an HTTP delete quest
        /// </summary>
        /// <param name="url">The requested url</param>
        /// <returns>A task on an HttpResponse</returns>
        public async Task<HttpResponse> DeleteRequestAsync(string url, CancellationTokenSource externalTokenSource = null, int timeout = 6000)
        {
            string accessToken = await App.GetAccessToken(true);
            if (accessToken == null)
            {
                return null;
            }
            var req = new HttpRequestMessage(HttpMethod.Delete, url);
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            req.Headers.ConnectionClose = true; //THIS SHOULD FIX THE HTTP10 POST ERROR WITH IOS

            return await SendRequestAsync(req, externalTokenSource, timeout);
        }

        /// <summary>
        /// Sends req, retrying up to 3 attempts 1 s apart, then asks the user whether to start
        /// another round of 3. Returns null on external cancellation, a failed clone or a declined
        /// retry. Failed POST, PUT and DELETE responses return at once with an error, while failed
        /// GETs are retried.
        /// </summary>
        public async Task<HttpResponse> SendRequestAsync(HttpRequestMessage req, CancellationTokenSource externalTokenSource = null, int timeout = 6000)
        {
            req.RequestUri = Rebase(req.RequestUri);
            string currentError = "";
            bool canceled = false;
            int attempt = 1;
            while (!canceled)
            {
                while (attempt <= 3)
                {
                    // A fresh timeout source per attempt, linked with the external one when given,
                    // so either can cancel the send.
                    CancellationTokenSource linkedTokenSource = null; //RUN ASYNC SO THAT TIMEOUT IS WORKING
                    var timeoutTokenSource = new CancellationTokenSource();
                    if (externalTokenSource == null)
                    {
                        linkedTokenSource = timeoutTokenSource;
                    }
                    else
                    {
                        linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, externalTokenSource.Token);
                    }
                    // The timeout is counted in milliseconds: the default 6000 is 6 s.
                    timeoutTokenSource.CancelAfter(TimeSpan.FromMilliseconds(timeout));
                    try
                    {
                        var response = await _HttpClient.SendAsync(req, linkedTokenSource.Token);
                        HttpResponse responseInfo = new HttpResponse { Status = response.StatusCode, Content = response.Content, Error = null };
                        // Non-GET failures are returned immediately instead of being retried, so a
                        // write the server may already have applied is not repeated.
                        if (!response.IsSuccessStatusCode && (req.Method == HttpMethod.Post || req.Method == HttpMethod.Put || req.Method == HttpMethod.Delete))
                        {
                            // An empty reason phrase is replaced by a translated message for the
                            // status code.
                            string error = response.ReasonPhrase == "" ? GetErrorMessage(response.StatusCode) : response.ReasonPhrase;
                            responseInfo.Error = error;
                            return responseInfo;
                        }
                        else if (response.IsSuccessStatusCode)
                        {
                            return responseInfo;
                        }
                        else
                        {
                            currentError = response.ReasonPhrase == "" ? GetErrorMessage(response.StatusCode) : response.ReasonPhrase;
                            response.Dispose();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A timeout cancellation falls through to another attempt; only
                        // cancellation by the caller stops at once.
                        if (externalTokenSource != null && externalTokenSource.IsCancellationRequested)
                        {
                            return null;
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                    finally
                    {
                        // Both sources are released after each attempt; the linked one is the
                        // timeout source itself when no external source is given.
                        linkedTokenSource.Dispose();
                        timeoutTokenSource.Dispose();
                    }
                    attempt++;
                    // A clone is made after every failed attempt, including the third, so the
                    // request is ready if the user chooses to retry.
                    req = await CloneRequest(req); //Clone request is necessary because a HttpRequestMessage cannot be sent twice
                    if (req == null)
                    { //In this case, cloning the request failed
                        return null;
                    }
                    await Task.Delay(1000);
                }
                // After 3 failed attempts the user is asked on the main thread; "Yes" resets the
                // counter for 3 more, "No" ends the loop and returns null.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    string title = TranslateManager.GetString("NetworkError");
                    // currentError is set only by a failed GET response, so after timeouts or
                    // exceptions the message holds just the retry question.
                    string message = currentError + " \n " + TranslateManager.GetString("WouldYouLikeToRetry");
                    string retry = TranslateManager.GetString("Yes");
                    string cancel = TranslateManager.GetString("No");
                    if (await Application.Current.MainPage.DisplayAlert(title, message, retry, cancel))
                    {
                        attempt = 1;
                        canceled = false;
                    }
                    else
                    {
                        canceled = true;
                    }
                });
            }
            return null;
        }

        /// <summary>
        /// Maps 404, 403 and 500 to translated texts; every other code gets the generic
        /// unknown-error text.
        /// </summary>
        private string GetErrorMessage(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.NotFound:
                    return TranslateManager.GetString("RequestedResourceNotFound");
                case HttpStatusCode.Forbidden:
                    return TranslateManager.GetString("UnauthorizedAccessToRequestedResource");
                case HttpStatusCode.InternalServerError:
                    return TranslateManager.GetString("ServerErrorContactSupport");
                default:
                    return TranslateManager.GetString("UnknownError");
            }
        }

        /// <summary>
        /// Builds a sendable copy of req with the same method, URI, content bytes and content
        /// headers, and a refreshed token. Returns null when the content cannot be read.
        /// </summary>
        private async Task<HttpRequestMessage> CloneRequest(HttpRequestMessage req)
        {
            // Request headers other than Authorization and ConnectionClose are not copied; the
            // client's default headers are added again on send.
            var clone = new HttpRequestMessage(req.Method, req.RequestUri);

            //Copy the request's content (via a MemoryStream) into the cloned object
            var ms = new System.IO.MemoryStream();
            if (req.Content != null)
            {
                try
                {
                    await req.Content.CopyToAsync(ms).ConfigureAwait(false); //copy content into a stream
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }

                // Rewinds the stream so the new StreamContent sends from the first byte.
                ms.Position = 0;
                clone.Content = new StreamContent(ms);
                if (req.Content.Headers != null)
                {
                    foreach (var h in req.Content.Headers)
                    { //copy headers from original request content
                        clone.Content.Headers.Add(h.Key, h.Value);
                    }
                }
            }
            // Basic credentials are copied unchanged; any other scheme gets a newly fetched bearer
            // token, which may be null if no token is available.
            if (req.Headers.Authorization.Scheme == "Basic")
            {
                clone.Headers.Authorization = req.Headers.Authorization;
            }
            else
            {
                var accessToken = await App.GetAccessToken(true);
                clone.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            }
            clone.Headers.ConnectionClose = true; //THIS SHOULD FIX THE HTTP10 POST ERROR WITH IOS
            return clone;
        }
    }
}
