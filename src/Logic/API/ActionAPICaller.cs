/*
 * Builds the REST URLs for an area's actions, an action's pinned areas and an action's messages,
 * and passes them to the GetRequestAsync, PostRequestAsync and PutRequestAsync helpers inherited
 * from BaseAPICaller. Reads return the deserialized view model directly. Create and update calls
 * serialize the view model to JSON with Json.NET and return an HttpResponseConverted wrapping a
 * nullable int. List arguments become query-string parts through GetQueryFromArray.
 */
using Newtonsoft.Json;
using RenveTecCommon.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenveTec.Logic.API
{
    class ActionAPICaller : BaseAPICaller
    {
        public async Task<MobileActionListVM> GetActionsOfArea(int areaID, bool includeArchive, List<string> subAreaIDs)
        {
            // The bool is interpolated with its .NET text, so the query reads includeArchive=True
            // or includeArchive=False. The sub-area part comes after the ampersand in whatever
            // form GetQueryFromArray builds.
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/actions?includeArchive={includeArchive}&{GetQueryFromArray("subAreaIDs", subAreaIDs)}";
            return await GetRequestAsync<MobileActionListVM>(fullURL);
        }

        public async Task<MobileActionVM> GetAction(int areaID, int actionID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/actions/{actionID}";
            return await GetRequestAsync<MobileActionVM>(fullURL);
        }

        public async Task<MobileAreaListVM> GetPinnedAreasOfAction(int actionID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/actions/{actionID}/pinnedAreas";
            return await GetRequestAsync<MobileAreaListVM>(fullURL);
        }

        public async Task<HttpResponseConverted<int?>> CreateAction(int areaID, MobileActionVM actionToCreate, List<string> pinnedAreas)
        {
            // The pinned area IDs travel in the query string, not in the JSON body.
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/actions?{GetQueryFromArray("pinnedAreaIDs", pinnedAreas)}";
            string body = JsonConvert.SerializeObject(actionToCreate);
            return await PostRequestAsync<int?>(fullURL, body);
        }

        public async Task<HttpResponseConverted<int?>> UpdateAction(int areaID, MobileActionVM actionEdited, List<string> pinnedAreas)
        {
            // The action's ID in the path is taken from the edited object itself, so the path and
            // the body name the same action.
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/actions/{actionEdited.ID}?{GetQueryFromArray("pinnedAreaIDs", pinnedAreas)}";
            string body = JsonConvert.SerializeObject(actionEdited);
            // Updates use PUT, while creation above uses POST on the collection URL.
            return await PutRequestAsync<int?>(fullURL, body);
        }

        public async Task<MobileActionMessageVM> GetActionMessage(int areaID, int actionID, int messageID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/actions/{actionID}/messages/{messageID}";
            return await GetRequestAsync<MobileActionMessageVM>(fullURL);
        }

        public async Task<MobileActionMessageListVM> GetActionMessages(int areaID, int actionID)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/actions/{actionID}/messages";
            return await GetRequestAsync<MobileActionMessageListVM>(fullURL);
        }

        public async Task<HttpResponseConverted<int?>> CreateActionMessage(int areaID, int actionID, MobileActionMessageVM messageToCreate)
        {
            string fullURL = $"https://im.api.example/renvetec/api/areas/{areaID}/actions/{actionID}/messages";
            string body = JsonConvert.SerializeObject(messageToCreate);
            return await PostRequestAsync<int?>(fullURL, body);
        }
    }
}
