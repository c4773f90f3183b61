/*
 * Wraps the action endpoints: each method makes a new ActionAPICaller, forwards the area's VM.ID
 * with its other arguments, and wraps the returned view models in PCSAction, Area or ActionMessage
 * objects. A null reply from the API becomes a null return, so callers can tell a failed call from
 * an empty list. Create and update calls pass the API's HttpResponseConverted back unchanged.
 * GetActionsContainsString filters a list already in memory, with no API call.
 */
using RenveTec.Logic.API;
using RenveTec.Models;
using RenveTecCommon.Models;
using RenveTecCommon.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
                    
namespace RenveTec.Logic.Services
{
    public class ActionService : BaseService
    {
        /// <summary>
        /// When isSubAreasInclude is false, an empty list is sent whatever subAreaIDs holds; when
        /// true, subAreaIDs is passed as given. The result is null when the API gives no reply,
        /// otherwise one PCSAction per returned action, in the order returned.
        /// </summary>
        public async Task<List<PCSAction>> GetActionsOfArea(int areaID, bool isArchivedInclude, bool isSubAreasInclude, List<string> subAreaIDs)
        {
            var api = new ActionAPICaller();
            var sentSubAreaIDs = !isSubAreasInclude ? new List<string>() : subAreaIDs;
            MobileActionListVM mobileActionListVM = await api.GetActionsOfArea(areaID, isArchivedInclude, sentSubAreaIDs);
            if (mobileActionListVM != null)
            {
                return mobileActionListVM.Actions.Select(a => { return new PCSAction(a); }).ToList();
            }
            return null;
        }

        /// <summary>
        /// There are three outcomes: null when the API gives no reply, an empty list when the reply
        /// has null or no areas, and otherwise one Area per entry, each built with a null second
        /// argument.
        /// </summary>
        public async Task<List<Area>> GetPinnedAreasOfAction(int actionID)
        {
            var api = new ActionAPICaller();
            MobileAreaListVM mobileAreaListVM = await api.GetPinnedAreasOfAction(actionID);
            if (mobileAreaListVM != null)
            {
                if (mobileAreaListVM.Areas == null || mobileAreaListVM.Areas.Count() == 0)
                {
                    return new List<Area>();
                }
                return mobileAreaListVM.Areas.Select(a => { return new Area(a, null); }).ToList();
            }
            return null;
        }

        /// <summary>
        /// Only area.VM.ID is taken from area, and the response is returned without its status
        /// being checked.
        /// </summary>
        public async Task<HttpResponseConverted<int?>> CreateAction(Area area, MobileActionVM mobileActionVM, List<string> pinnedAreas)
        {
            var api = new ActionAPICaller();
            return await api.CreateAction(area.VM.ID, mobileActionVM, pinnedAreas);
        }

        public async Task<HttpResponseConverted<int?>> UpdateAction(Area area, MobileActionVM mobileActionVM, List<string> pinnedAreas)
        {
            var api = new ActionAPICaller();
            return await api.UpdateAction(area.VM.ID, mobileActionVM, pinnedAreas);
        }

        public async Task<PCSAction> GetAction(Area area, int id)
        {
            var api = new ActionAPICaller();
            MobileActionVM mobileActionVM = await api.GetAction(area.VM.ID, id);
            if (mobileActionVM != null)
            {
                return new PCSAction(mobileActionVM);
            }
            return null;
        }

        public async Task<ActionMessage> GetActionMessage(Area area, int actionID, int messageID)
        {
            var api = new ActionAPICaller();
            MobileActionMessageVM mobileActionMessageVM = await api.GetActionMessage(area.VM.ID, actionID, messageID);
            if (mobileActionMessageVM != null)
            {
                return new ActionMessage(mobileActionMessageVM);
            }
            return null;
        }

        public async Task<List<ActionMessage>> GetActionMessages(Area area, int id)
        {
            var api = new ActionAPICaller();
            MobileActionMessageListVM mobileActionMessageListVM = await api.GetActionMessages(area.VM.ID, id);
            if (mobileActionMessageListVM != null)
            {
                return mobileActionMessageListVM.ActionMessages.Select(am => { return new ActionMessage(am); }).ToList();
            }
            return null;
        }

        public async Task<HttpResponseConverted<int?>> CreateActionMessage(Area area, int actionID, MobileActionMessageVM messageToCreate)
        {
            var api = new ActionAPICaller();
            return await api.CreateActionMessage(area.VM.ID, actionID, messageToCreate);
        }

        /// <summary>
        /// This is a case-insensitive substring filter: the search and each field are lowered with
        /// ToLower, and an action is kept if any listed field contains the search. A null or
        /// whitespace-only search returns the same list object; otherwise a new list is built.
        /// Example: "ABC" becomes "abc" and keeps an action whose ProblemDescription is "Fix abc
        /// valve". CreationDate and Status are matched through ToString, so the date text follows
        /// the current culture.
        /// </summary>
        public List<PCSAction> GetActionsContainsString(List<PCSAction> actions, string search)
        {
            string searchL = search?.ToLower();
            if (string.IsNullOrWhiteSpace(search))
            {
                return actions;
            }
            Predicate<PCSAction> isValid = delegate (PCSAction action)
            {
                // ActionDescription is the only field checked for null; a null one simply does not
                // match.
                if (!
                    (
                        action.VM.CreationDate.ToString().ToLower().Contains(searchL)
                        || action.VM.Creator.ToLower().Contains(searchL)
                        || action.VM.Manager.Name.ToLower().Contains(searchL)
                        || action.Domain.TranslatedName.ToLower().Contains(searchL)
                        || action.VM.Status.ToString().ToLower().Contains(searchL)
                        || action.VM.ProblemDescription.ToLower().Contains(searchL)
                        || (action.VM.ActionDescription != null && action.VM.ActionDescription.ToLower().Contains(searchL))
                        || action.VM.Localisation.Name.ToLower().Contains(searchL)
                    )
                )
                {
                    return false;
                }
                return true;
            };
            return actions.Where(action => isValid(action)).ToList();
        }
    }
}
