namespace RenveTec.Logic.API
{
    /// <summary>
    /// Endpoints of the signed-in user and of the app's versions.
    /// </summary>
    class UserAPICaller : BaseAPICaller
    {
        /// <summary>
        /// The identity claims, whose names differ from UserInfo's properties.
        /// </summary>
        public async Task<UserInfo> GetUserInfo()
        {
            string fullURL = "https://im.api.example/renvetec/api/users/me";
            HttpResponse response = await GetRequestAsync(fullURL);
            if (response == null || response.Content == null)
            {
                return null;
            }
            return new UserInfo(await response.Content.ReadAsStringAsync());
        }

        public async Task<MobileLatestVersion> GetLastVersion(string platform)
        {
            string fullURL = $"https://im.api.example/renvetec/api/versions/latest?platform={platform}";
            return await GetRequestAsync<MobileLatestVersion>(fullURL);
        }
    }
}
