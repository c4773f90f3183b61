namespace RenveTec.Logic.Services
{
    public class SiteService
    {
        /// <summary>
        /// Get a specific Site from api with siteID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<MobileSiteVM> GetSite(int id)
        {
            SiteAPICaller api = new SiteAPICaller();
            return await api.GetSite(id);
        }

        /// <summary>
        /// Get current site of user
        /// </summary>
        /// <returns></returns>
        public async Task<MobileSiteVM> GetUserSite()
        {
            SiteAPICaller api = new SiteAPICaller();
            return await api.GetUserSite();
        }

        /// <summary>
        /// Get user's site list
        /// </summary>
        /// <returns></returns>
        public async Task<List<MobileSiteVM>> GetSitesOfUser()
        {
            SiteAPICaller api = new SiteAPICaller();
            MobileSiteListVM result = await api.GetUserSites();
            if (result is not null)
            {
                return result.Sites.OrderBy(s => s.Name).ToList();
            }
            return null;
        }

        /// <summary>
        /// Get diskUsage of specific site in Mb
        /// </summary>
        /// <param name="siteID"></param>
        /// <returns></returns>
        public async Task<MobileSiteDiskUsage> GetDiskUsageForSiteInMb(int siteID)
        {
            SiteAPICaller api = new SiteAPICaller();
            return await api.GetDiskUsageForSiteInMb(siteID);
        }

        /// <summary>
        /// Returns null when the API call yields nothing.
        /// </summary>
        public async Task<List<MobileUserVM>> GetTaggableUsers(int siteID)
        {
            SiteAPICaller api = new SiteAPICaller();
            MobileUserListVM result = await api.GetTaggableUsers(siteID);
            if (result is not null)
            {
                return result.Users.ToList();
            }
            return null;
        }

        /// <summary>
        /// Search site containing the search in name or BU
        /// </summary>
        /// <param name="sites"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public List<MobileSiteVM> GetSitesContainsString(List<MobileSiteVM> sites, string search)
        {
            var searchL = search?.ToLower();
            if (string.IsNullOrWhiteSpace(search)) return sites;
            Predicate<MobileSiteVM> isValid = (site) => (
                site.Name.ToLower().Contains(searchL) ||
                site.BusinessUnit.ToLower().Contains(searchL));
            return sites.Where(site => isValid(site)).ToList();
        }

        /// <summary>
        /// Returns null when the API call yields nothing.
        /// </summary>
        public async Task<List<MobileActionStatusVM>> GetActionStatuses(int siteID)
        {
            SiteAPICaller api = new SiteAPICaller();
            MobileActionStatusListVM result = await api.GetActionStatuses(siteID);
            if (result is not null)
            {
                return result.ActionStatus.ToList();
            }
            return null;
        }
    }
}
