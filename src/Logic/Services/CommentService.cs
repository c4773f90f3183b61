/*
 * Wraps the comment endpoints: each call makes a new CommentAPICaller, forwards the area's VM.ID,
 * and wraps the returned view models in Comment objects, giving null when the API returns nothing.
 * Create and update return the API's HttpResponseConverted as is. GetCommentsContainsString
 * filters a list already in memory.
 */
using RenveTec.Logic.API;
using RenveTec.Models;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using RenveTecCommon.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenveTec.Logic.Services
{
    public class CommentService : BaseService
    {
        /// <summary>
        /// Comments are asked for between startDate and endDate. Sub-area IDs are sent only when
        /// isSubAreasInclude is true; otherwise an empty list is sent.
        /// </summary>
        public async Task<List<Comment>> GetCommentsOfArea(int areaID, DateTime startDate, DateTime endDate, bool isSubAreasInclude, List<string> subAreaIDs)
        {
            var api = new CommentAPICaller();
            var sentSubAreaIDs = !isSubAreasInclude ? new List<string>() : subAreaIDs;
            var ret = await api.GetCommentsOfArea(areaID, startDate, endDate, sentSubAreaIDs);
            if (ret != null)
            {
                return ret.Comments.Select(c => { return new Comment(c); }).ToList();
            }
            return null;
        }

        public async Task<HttpResponseConverted<int?>> CreateComment(Area area, MobileCommentVM mobileCommentVM)
        {
            var api = new CommentAPICaller();
            return await api.CreateComment(area.VM.ID, mobileCommentVM);
        }

        public async Task<HttpResponseConverted<int?>> UpdateComment(Area area, MobileCommentVM mobileCommentVM)
        {
            var api = new CommentAPICaller();
            return await api.UpdateComment(area.VM.ID, mobileCommentVM);
        }

        public async Task<Comment> GetComment(Area area, int id)
        {
            var api = new CommentAPICaller();
            MobileCommentVM res = await api.GetComment(area.VM.ID, id);
            if (res != null)
            {
                return new Comment(res);
            }
            return null;
        }

        public List<Comment> GetCommentsContainsString(List<Comment> comments, string search)
        {
            string searchL = search?.ToLower();
            if (string.IsNullOrWhiteSpace(search))
            {
                return comments;
            }
            Predicate<Comment> isValid = (comment) =>
            {
                if (  
                    comment.VM.Date.ToString().ToLower().Contains(searchL)
                    || comment.VM.Creator.ToLower().Contains(searchL)
                    || comment.VM.Content.ToLower().Contains(searchL)
                    || comment.VM.IndicatorName.ToLower().Contains(searchL)
                    || comment.VM.Content.ToLower().Contains(searchL)
                    || comment.Domain.Name.ToLower().Contains(searchL)
                    || comment.Domain.TranslatedName.ToLower().Contains(searchL)
                    || comment.Poste.Name.ToLower().Contains(searchL)
                    || comment.Poste.TranslatedName.ToLower().Contains(searchL)
                )
                {
                    return true;
                }
                return false;
            };
            return comments.Where(comment => isValid(comment)).ToList();
        }
    }
}
