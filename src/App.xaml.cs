/*
 * Holds the app's startup setup and a set of static token helpers backed by SecureStorage. Startup
 * enables experimental controls, sets the translation culture and shows the login page, and each
 * new installed version clears all stored values. GetAccessToken returns the cached access token
 * until its stored expiry passes, then renews it through TokenAPICaller using a refresh token that
 * GetRefreshToken still considers valid, and saves the result. Logout asks for confirmation, wipes
 * storage and returns to the login page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Helpers;
using System.Resources;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace RenveTec
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // These flags enable the Expander and MediaElement controls and are set before the
            // login page is created.
            Device.SetFlags(new string[] { "Expander_Experimental", "MediaElement_Experimental" });
            // Later lookups through Translate.Lang use the device's UI language.
            Translate.Lang.Culture = System.Globalization.CultureInfo.CurrentUICulture;
            MainPage = new Views.LoginPage();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // On the first start after an install or update, stored tokens are cleared, so the
            // user must sign in again.
            if (VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                SecureStorage.RemoveAll();
            }
        }

        #region token handler

        /// <summary>
        /// get token
        /// </summary>
        public static async Task<string> GetAccessToken(bool openLoginPageIfTokenIsNull = true)
        {
            var token = await SecureStorage.GetAsync("access_token");

            // A missing stored expiry counts as expired, so a token saved without one is always
            // renewed.
            var expires_token = await IsAccessTokenExpired();
            Logic.API.TokenAPICaller tokenAPICaller = new Logic.API.TokenAPICaller();
            if (token == null || expires_token) //get token first time
            {
                // A missing or expired refresh token, or a failed renewal, makes this return null
                // without storing anything.
                var refresh_token = await GetRefreshToken();
                if (refresh_token == null) return null;

                Models.Token access_token = await tokenAPICaller.GetTokenFromRefresh(refresh_token);
                if (access_token == null) return null;

                await SaveAccessToken(access_token.token, access_token.expires);

                return access_token.token;
            }
            if(token == null && openLoginPageIfTokenIsNull)
                await tokenAPICaller.LoginThroughSSO(true);

            return token;
        }

        public static async Task<bool> IsAccessTokenExpired()
        {
            var str_expires_token = await SecureStorage.GetAsync("expires_token");

            if (str_expires_token == null) {
                return true;
            }
            // The text was written by ToString in SaveAccessToken and is parsed back with the
            // current culture.
            return Convert.ToDateTime(str_expires_token) <= DateTime.UtcNow;
        }

        public static async Task SaveAccessToken(string access_token, int expires)
        {
            await SecureStorage.SetAsync("access_token", access_token);

            // A zero or negative lifetime keeps any previously stored expiry.
            if(expires > 0)
                await SecureStorage.SetAsync("expires_token", DateTime.UtcNow.AddSeconds(expires).ToString());
        }

        public static async Task SaveRefreshToken(string refresh_token, int expires)
        {
            await SecureStorage.SetAsync("refresh_token", refresh_token);

            if (expires > 0)
                await SecureStorage.SetAsync("expired_refresh", DateTime.UtcNow.AddSeconds(expires).ToString());
        }

        public static async Task<bool> IsRefreshTokenExpired()
        {
            var str_expires_token = await SecureStorage.GetAsync("expired_refresh");
            if (str_expires_token == null) return true;
            // The refresh token is treated as expired two days early, e.g. one stored as valid for
            // 10 days is rejected after 8.
            return Convert.ToDateTime(str_expires_token).AddDays(-2) <= DateTime.UtcNow;
        }

        public static async Task<string> GetRefreshToken()
        {
            var refresh_token = await SecureStorage.GetAsync("refresh_token");
            var refresh_token_expired = await IsRefreshTokenExpired();
            if (refresh_token == null || refresh_token_expired) return null;

            return refresh_token;
        }

        /// <summary>
        /// async void means callers cannot await or observe the result.
        /// </summary>
        public static async void Logout()
        {
                bool answer = await Current.MainPage.DisplayAlert(TranslateManager.GetString("Logout"), "", TranslateManager.GetString("Yes"), TranslateManager.GetString("No"));

                if (answer)
                {
                    SecureStorage.RemoveAll();

                    Current.MainPage = new Views.LoginPage();

                }
        }
        #endregion

        private static ResourceManager TranslateManager = new ResourceManager(typeof(Translate.Lang));

    }
}
