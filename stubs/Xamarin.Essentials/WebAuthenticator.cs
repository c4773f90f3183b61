// Stands in for the Xamarin.Essentials package (sign-in browser): there is no device here, so the sign-in URL is requested directly.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Any answer other than a 3xx redirect to an absolute URL that starts with the callback URL
    /// ends in TaskCanceledException, which the real authenticator throws only when the user
    /// cancels.
    /// </summary>
    public static class WebAuthenticator
    {
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var response = await client.GetAsync(url))
            {
                Uri location = response.Headers.Location;
                if ((int)response.StatusCode / 100 != 3 || location == null || !location.IsAbsoluteUri
                    || !location.AbsoluteUri.StartsWith(callbackUrl.AbsoluteUri))
                    throw new TaskCanceledException();
                var result = new WebAuthenticatorResult();
                foreach (string part in location.Query.TrimStart('?').Split('&'))
                {
                    string[] pair = part.Split(new[] { '=' }, 2);
                    if (pair[0].Length > 0)
                        result.Properties[WebUtility.UrlDecode(pair[0])] = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
                }
                return result;
            }
        }
    }

    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string AccessToken => Get("access_token");

        public string RefreshToken => Get("refresh_token");

        public string Get(string key) => Properties.TryGetValue(key, out string value) ? value : null;
    }
}
