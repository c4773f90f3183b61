/*
 * Builds the URLs for reading one area, the areas of a site, and an area's localisations, managers
 * and team leaders. Each call goes through the inherited GetRequestAsync, which returns the
 * deserialized list or area view model.
 */
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveTec.Logic.API
{
    class AreaAPICaller : BaseAPICaller
    {
        public async Task<MobileAreaVM> GetArea(int areaID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}";
            return await GetRequestAsync<MobileAreaVM>(fullURL);
        }

        /// <summary>
        /// When no site is given, -1 is placed in the path as is, giving /sites/-1/areas.
        /// </summary>
        public async Task<MobileAreaListVM> GetUserAreas(int siteID = -1)
        {
            string fullURL = $"https://im.api.example/renvetec/api/sites/{siteID}/areas";
            return await GetRequestAsync<MobileAreaListVM>(fullURL);
        }

        public async Task<MobileLocalisationListVM> GetLocalisationsOfArea(int areaID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/localisations";
            return await GetRequestAsync<MobileLocalisationListVM>(fullURL);
        }

        public async Task<MobileManagerListVM> GetManagersOfArea(int areaID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/managers";
            return await GetRequestAsync<MobileManagerListVM>(fullURL);
        }

        public async Task<MobileTeamLeaderListVM> GetTeamLeadersOfArea(int areaID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/teamLeaders";
            return await GetRequestAsync<MobileTeamLeaderListVM>(fullURL);
        }
    }
}
