/*
 * Fetches areas and their related lists through AreaAPICaller, returning null when the API gives
 * no reply. GetUserAreas turns the user's flat list of areas into a tree: it groups every area
 * under its ParentID, picks a root, and hands both to Create, which walks the groups recursively
 * to set Parent and Children. The localisation, manager and team-leader methods return the API
 * lists as new lists.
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
    public class AreaService
    {
        public async Task<Area> GetArea(int id)
        {
            var api = new AreaAPICaller();
            MobileAreaVM mobileAreaVM = await api.GetArea(id);
            if (mobileAreaVM != null)
            {
                return new Area(mobileAreaVM);
            }
            return null;
        }

        /// <summary>
        /// A parent ID equal to -1, or one that no area in the list has, marks the root: the top of
        /// the areas the user can see.
        /// </summary>
        public async Task<Area> GetUserAreas(int siteID = -1)
        {
            var api = new AreaAPICaller();
            MobileAreaListVM areas = await api.GetUserAreas(siteID);
            if (areas != null)
            {
                // ToDictionary throws if two areas share an ID. The root is found through it.
                Dictionary<int, MobileAreaVM> areasByID = areas.Areas.ToDictionary(a => { return a.ID; });
                // Example: areas 1 (parent -1), 2 (parent 1) and 3 (parent 1) give {-1: [1], 1:
                // [2, 3]}, so area 1 becomes the root, with children 2 then 3.
                Dictionary<int, List<Area>> childrenByParentID = new Dictionary<int, List<Area>>();
                // create one Area per MobileAreaVM. Keep childrenByParentID: MobileAreaVM.ParentID -> List<areaToInsert>
                foreach(MobileAreaVM areaVM in areas.Areas)
                {
                    Area areaToInsert = new Area(areaVM);
                    if (!childrenByParentID.TryGetValue(areaVM.ParentID, out List<Area> siblings))
                    {
                        siblings = new List<Area>();
                        childrenByParentID.Add(areaVM.ParentID, siblings);
                    }
                    siblings.Add(areaToInsert);
                }
                // The root is the first area whose ParentID is -1 or names an ID that is not in
                // the list. A new Area is built for it instead of being taken from
                // childrenByParentID; its children still come from the groups.
                MobileAreaVM rootVM = areas.Areas.Where(a => a.ParentID == -1 || !areasByID.ContainsKey(a.ParentID)).FirstOrDefault();
                return Create(null, new Area(rootVM), childrenByParentID);
            }
            return null;
        }

        /// <summary>
        /// Sets area.Parent, then recursively builds each child listed under area.VM.ID in
        /// childrenByParentID and adds it to area.Children in list order. Children is created only
        /// before the first add, so an area with no children keeps whatever Children it already
        /// had. Returns the same area object it was given.
        /// </summary>
        public Area Create(Area parent, Area area, Dictionary<int, List<Area>> childrenByParentID)
        {
            area.Parent = parent;
            if (!childrenByParentID.TryGetValue(area.VM.ID, out List<Area> children))
            {
                children = new List<Area>();
            }
            foreach(Area child in children)
            {
                if (area.Children == null)
                {
                    area.Children = new List<Area>();
                }
                area.Children.Add(Create(area, child, childrenByParentID));
            }
            return area;
        }

        public async Task<List<MobileLocalisationVM>> GetLocalisationsOfArea(int areaID)
        {
            var api = new AreaAPICaller();
            MobileLocalisationListVM mobileLocalisationListVM = await api.GetLocalisationsOfArea(areaID);
            if (mobileLocalisationListVM != null)
            {
                return mobileLocalisationListVM.Localisations.ToList();
            }
            return null;
        }

        public async Task<List<MobileManagerVM>> GetManagersOfArea(int areaID)
        {
            var api = new AreaAPICaller();
            MobileManagerListVM mobileManagerListVM = await api.GetManagersOfArea(areaID);
            if (mobileManagerListVM != null)
            {
                return mobileManagerListVM.Managers.ToList();
            }
            return null;
        }

        public async Task<List<MobileTeamLeaderVM>> GetTeamLeadersOfArea(int areaID)
        {
            var api = new AreaAPICaller();
            MobileTeamLeaderListVM mobileTeamLeaderListVM = await api.GetTeamLeadersOfArea(areaID);
            if (mobileTeamLeaderListVM != null)
            {
                return mobileTeamLeaderListVM.TeamLeaders.ToList();
            }
            return null;
        }
    }
}
