/*
 * Site endpoints, each a GET whose path is fixed text plus the site ID where the method takes one.
 * The inherited GetRequestAsync<T> sends the request and returns the body deserialized as T.
 * GetUserSite and GetUserSites take no ID and ask for the current site and the site list.
 */
namespace RenveTec.Logic.API
{
    /// <summary>
    /// Site endpoints. Each call builds the URL from the given IDs and returns the deserialized
    /// view model.
    /// </summary>
    class SiteAPICaller : BaseAPICaller
    {
        public async Task<MobileSiteVM> GetSite(int siteID)
        {
            // For siteID 12 the path ends in sites/12; the ID is inserted as it is, so 0 or a
            // negative ID still makes a request.
            string fullURL = $"https://im.api.example/renvetec/api/sites/{siteID}";
            return await GetRequestAsync<MobileSiteVM>(fullURL);
        }

        public async Task<MobileSiteVM> GetUserSite()
        {
            string fullURL = "https://im.api.example/renvetec/api/sites/current";
            return await GetRequestAsync<MobileSiteVM>(fullURL);
        }

        public async Task<MobileSiteListVM> GetUserSites()
        {
            string fullURL = "https://im.api.example/renvetec/api/sites";
            return await GetRequestAsync<MobileSiteListVM>(fullURL);
        }

        public async Task<MobileSiteDiskUsage> GetDiskUsageForSiteInMb(int siteID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/sites/{siteID}/diskUsage";
            return await GetRequestAsync<MobileSiteDiskUsage>(fullURL);
        }

        public async Task<MobileUserListVM> GetTaggableUsers(int siteID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/sites/{siteID}/taggableUsers";
            return await GetRequestAsync<MobileUserListVM>(fullURL);
        }

        public async Task<MobileActionStatusListVM> GetActionStatuses(int siteID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/sites/{siteID}/actionStatuses";
            return await GetRequestAsync<MobileActionStatusListVM>(fullURL);
        }
    }
}
