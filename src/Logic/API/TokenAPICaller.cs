using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace RenveTec.Logic.API
{
    /// <summary>
    /// Sign-in endpoints. The requests here carry no bearer token: they are the way to get one.
    /// </summary>
    class TokenAPICaller : BaseAPICaller
    {
        private const string CallbackUrl = "renvetec://auth";
        private const string ClientID = "renvetec-mobile";

        /// <summary>
        /// Opens the sign-in page (with the login form when isThroughLogin) and stores the tokens
        /// it returns; false when the sign-in fails or is cancelled.
        /// </summary>
        public async Task<bool> LoginThroughSSO(bool isThroughLogin)
        {
            try
            {
                string prompt = isThroughLogin ? "login" : "none";
                Uri loginUrl = Rebase(new Uri($"https://im.api.example/renvetec/api/auth/login?prompt={prompt}&redirect_uri={Uri.EscapeDataString(CallbackUrl)}"));
                WebAuthenticatorResult result = await WebAuthenticator.AuthenticateAsync(loginUrl, new Uri(CallbackUrl));
                await App.SaveAccessToken(result.AccessToken, int.Parse(result.Get("expires_in")));
                await App.SaveRefreshToken(result.RefreshToken, int.Parse(result.Get("refresh_expires_in")));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Exchanges the refresh token for a new access token and stores the new refresh token; null
        /// when the exchange fails. Sent by hand: the request helpers ask App for an access token,
        /// which calls this method.
        /// </summary>
        public async Task<Token> GetTokenFromRefresh(string refreshToken)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, "https://im.api.example/renvetec/api/token/refresh");
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientID + ":")));
            req.Headers.ConnectionClose = true;
            req.Content = new StringContent(new JObject { ["refresh_token"] = refreshToken }.ToString(), Encoding.UTF8, "application/json");
            HttpResponse response = await SendRequestAsync(req);
            if (response == null || response.Status != HttpStatusCode.OK)
            {
                return null;
            }
            JObject json = JObject.Parse(await response.Content.ReadAsStringAsync());
            await App.SaveRefreshToken((string)json["refresh_token"], (int)json["refresh_expires"]);
            return json.ToObject<Token>();
        }
    }
}
